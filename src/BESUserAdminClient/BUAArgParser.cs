using System;
using System.Text;
using VelneTro.BRK.BRKCommon;

namespace VelneTro.BRK.BESUserAdminClient
{
    /// <summary>
    /// This class parses the arguments to the BUAClient and assists in other aspects of formatting.
    /// It is recursive, so BUAArgParsers can have child BUAArgParsers,
    /// which can themselves have child BUAArgParsers.  There is no fixed depth.
    /// </summary>
    public class BUAArgParser
    {
        private static BUAArgParser instance = null;

        /// <summary>
        /// The children form a singly linked list: firstChild, then nextSibling. The order of
        /// adding is kept and drives the order of error messages.
        /// </summary>
        private BUAArgParser firstChild;        // The first argument that is a child of this parent argument.
        private BUAArgParser nextSibling;       // The next argument that is also a child to this same parent argument.
        /// <summary>
        /// A tag with a space is a valued argument. Only the part before the first space is matched
        /// on the command line, for example "-lookdir x:/temp" matches "-lookdir".
        /// </summary>
        private string tag;                     // The string tag that identifies this argument (eg. "-expiredays"), can mix and match flags and values using spaces (eg. "-lookdir x:/temp"), or be null to denote a special case group 
        //                                         that has no tag (ie. you should fit it in the argument list somewhere, but it itself is not visible or needs tagging)
        private string strippedTag;             // The tag up to its first space, with the spaces trimmed off the ends of it (eg. "-lookdir").
        private string helpString;              // The string to use when displaying the help or completion messages (ie. picture in the uses mind when they invoke help with this argument).
        private bool isFlag;                    // Is this a flag (eg. is_active)?  If not it goes on to have a parameter value.
        private bool isExclusiveGroup;          // If this is a parent that needs that only one of it's children be specified.  Thus, it is a child argument that has a list of explict options.
        /// <summary>
        /// Defaults to true for the protected root constructor. The root has a null tag, so
        /// CheckSyntax never reports it as missing.
        /// </summary>
        private bool isMandatory = true;        // Is this a mandatory field?
        private bool isSet;                     // Is this argument set?
        private string parameterValue;          // The value that is passed in for this parameter by the user (not used for flags).
        private bool maskArgumentValue;          // if true argument values are masked, eg for a password.

        /// <summary>
        /// The BUAArgParser instance is a singleton.
        /// </summary>
        public static BUAArgParser Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BUAArgParser();
                }

                return instance;
            }

            set // To allow e.g. a unit test to change the instance.
            {
                instance = value;
            }
        } // BUAArgParser.Instance
  
        /// <summary>
        /// This constructor is used for other serverops clients that don't have any command line 
        /// arguments and would use the automatic help even when just BUAArgParser.Instance is used to see 
        /// if "-h" has been used.
        /// Never use this constructor directly, use Instance for the singleton instance.
        /// </summary>
        protected BUAArgParser()
        {
            string logString = "BUAArgParser.BUAArgParser()";
            Logger.Debug("Entering method {0}", logString);
            Logger.Debug("Exiting method {0}", logString);
        }


        /// <summary>
        /// Construct a single argument.
        /// Never use this constructor directly, use AddMandatoryExclusiveGroup, 
        /// AddOptionalExclusiveGroup, AddMandatoryArgument, or AddOptionalArgument.
        /// </summary>
        protected BUAArgParser(string tag, string helpString, bool isMandatory, bool isExclusiveGroup)
        {
            string logString = string.Format("BUAArgParser.BUAArgParser({0}, {1}, {2}, {3}, {4})", tag, helpString, isMandatory, isExclusiveGroup, maskArgumentValue);
            Logger.Debug("Entering method {0}", logString);

            this.tag = tag;
            // A null tag marks an invisible group. It counts as a flag and is never matched
            // itself, but FindMatch always searches into its children.
            if (tag == null)
            {
				isFlag = true;
                strippedTag = null;
            }
            else
            {
				// Only the first space decides. "-Add Windows ID ..." becomes a valued argument
				// with strippedTag "-Add".
				int spaceLocation = tag.IndexOf(' ');
				if (spaceLocation > -1)
					{ 
						isFlag = false;
						strippedTag = tag.Substring(0, spaceLocation).Trim();
					}
					else
					{ 
						isFlag = true;
						strippedTag = tag.Trim();
					}
            }
            this.helpString = helpString;
            this.isMandatory = isMandatory;
            this.isExclusiveGroup = isExclusiveGroup;

            Logger.Debug("Exiting method {0}", logString);
        } // BUAArgParser.BUAArgParser().

        
        /// <summary>
        /// This argument is a parent argument grouping one or more other arguments.
        /// Code<blockquote><pre>
        /// BUAArgParser main = new BUAArgParser("Root", "Should not be seen.", false, false);
        ///  BUAArgParser aeg = main.AddMandatoryExclusiveGroup("Action", "Choose the action to perform.");
        ///  aeg.AddMandatoryArgument("-Add Windows ID - optionally 12 digit Alt ID -E Expiry Date (-ExpireDays days from now if expiry not set) -I Is_active -A Alert_method - optional Alert_email_addr - -level access_level"
        ///                            ,"Add a user.");
        ///   aeg.AddOptionalArgument("-Query [Windows ID]" 
        ///                               , "Query for the user with the Windows ID given; else the user ID determined from Windows Authentication. ");
        /// main.ProcessArgs(arguments);
        /// </pre></blockquote>
        /// Create a new argument node, add it to the parent, and return it for further modification.
        /// </summary>
        public virtual BUAArgParser AddMandatoryExclusiveGroup(string tag, string helpString)
        {
            string logString = string.Format("BUAArgParser.AddMandatoryExclusiveGroup({0}, {1})", tag, helpString);
            Logger.Debug("Entering method {0}", logString);

            BUAArgParser newArgument = new BUAArgParser(tag, helpString, true, true);
            this.AddExistingArgument(newArgument);

            Logger.Debug("Exiting method {0}", logString);

            return newArgument;
        
        } 

        /// <summary>
        /// This argument is a parent argument grouping one or more other arguments.
        /// Create a new argument node, add it to the parent, and return it for further modification.
        /// </summary>
        public virtual BUAArgParser AddOptionalExclusiveGroup(string tag, string helpString)
        {
            string logString = string.Format("BUAArgParser.AddOptionalExclusiveGroup({0}, {1})", tag, helpString);
            Logger.Debug("Entering method {0}", logString);

            BUAArgParser newArgument = new BUAArgParser(tag, helpString, false, true);
            this.AddExistingArgument(newArgument);

            Logger.Debug("Exiting method {0}", logString);

            return newArgument;
        } 

        /// <summary>
        /// This argument is a scalar.
        /// Create a new argument node, add it to the parent, and return it for further modification.
        /// </summary>
        public virtual BUAArgParser AddMandatoryArgument(string tag, string helpString)
        {
            string logString = string.Format("BUAArgParser.AddMandatoryArgument({0}, {1})", tag, helpString);
            Logger.Debug("Entering method {0}", logString);

            BUAArgParser newArgument = new BUAArgParser(tag, helpString, true, false);
            this.AddExistingArgument(newArgument);

            Logger.Debug("Exiting method {0}", logString);

            return newArgument;
        } 

        /// <summary>
        /// This argument is a scalar.
        /// Create a new argument node, add it to the parent, and return it for further modification.
        /// </summary>
        public virtual BUAArgParser AddOptionalArgument(string tag, string helpString)
        {
            string logString = string.Format("BUAArgParser.AddOptionalArgument({0}, {1})", tag, helpString);
            Logger.Debug("Entering method {0}", logString);

            BUAArgParser newArgument = new BUAArgParser(tag, helpString, false, false);
            this.AddExistingArgument(newArgument);

            Logger.Debug("Exiting method {0}", logString);

            return newArgument;
        } 
        
        /// <summary>
        /// AddMandatoryExclusiveGroup, AddMandatoryArgument, and AddOptionalArgument call this.
        /// </summary>
        public virtual BUAArgParser AddExistingArgument(BUAArgParser argument)
        {
            string logString = "BUAArgParser.AddExistingArgument(BUAArgParser)";
            Logger.Debug("Entering method {0}", logString);

			// New arguments go at the end of the sibling list, which walks the whole list on each
			// add. Adding the same node twice would link it to itself.
			if (this.firstChild == null) 
				this.firstChild = argument;
			else 
			{
				BUAArgParser child = this.firstChild;
				while (child.nextSibling != null) 
					child = child.nextSibling;
			
				child.nextSibling = argument;
			}

            Logger.Debug("Exiting method {0}", logString);

            return argument;
        } // BUAArgParser.AddExistingArgument().


        /// <summary>
        /// Mask the argument value.
        /// </summary>
        /// <returns>the same instance, so you can chain the calls.</returns>
        public virtual BUAArgParser MaskArgumentValue()
        {
            string logString = string.Format("BUAArgParser.MaskArgumentValue() for {0}", tag);
            Logger.Debug("Entering method {0}", logString);

            this.maskArgumentValue = true;

            Logger.Debug("Exiting method {0}", logString);

            return this;
        } // BUAArgParser.MaskArgumentValue().

  

        /// <summary>
        /// Recursive function to find a match for this tag (only in branches that are already set,
        /// unless matchUnsetBranches is true).
        /// Returns null if there is not match.
        /// </summary>
        private BUAArgParser FindMatch(string argument, bool matchUnsetBranches)
        {
            string logString = string.Format("BUAArgParser.FindMatch(<argument>, {0}) for {1}", matchUnsetBranches, tag);
            Logger.Debug("Entering method {0}", logString);

            // Matching ignores case against either the short tag or the full tag text. The first
            // match in depth-first, added order wins, so duplicate tags shadow later ones.
            if ((strippedTag != null && strippedTag.Equals(argument, StringComparison.OrdinalIgnoreCase))
                || (tag != null && tag.Equals(argument, StringComparison.OrdinalIgnoreCase)))
            {
                Logger.Debug("Found match for {0}", argument);

                Logger.Debug("Exiting method {0}", logString);

                return this;
            }
    
            // Unset branches are searched only on request or through untagged groups. ProcessArgs
            // always passes true, so any argument in the tree can be set regardless of its parent.
            if (this.isSet || matchUnsetBranches || this.tag == null)
            {
                for (BUAArgParser child = this.firstChild; child != null; child = child.nextSibling)
                {
                    BUAArgParser match = child.FindMatch(argument, matchUnsetBranches);
                    if (match != null)
                    {
                        Logger.Debug("Exiting method {0}", logString);

                        return match;
                    }
                }
            }

            Logger.Debug("Exiting method {0}", logString);

            return null;
        } // BUAArgParser.FindMatch().

        /// <summary>
        /// Check for a syntax error.
        /// </summary>
        private string CheckSyntax(string unsetParent, bool isInExclusiveGroup)
        {
            string logString = string.Format("BUAArgParser.CheckSyntax() for {0}", tag);
            Logger.Debug("Entering method {0}", logString);

            // A mandatory argument is only required when all its ancestors are set. Children of an
            // exclusive group are skipped here, because the group's own one-of check covers them.
            if (isMandatory && !isSet && tag != null && !isInExclusiveGroup && unsetParent == null)
            {
                Logger.Debug("Exiting method {0}", logString);

                return "Mandatory argument \"" + strippedTag + "\" not specified.";
            }

            string error = null;
            // A valued argument given as the last word, or followed by a plain "-x" word, is set
            // but has no value, which is reported here.
            if (!isFlag && isSet && this.parameterValue == null && tag != null && unsetParent == null)
            {
                error = "Value should be specified for the \"" + strippedTag + "\" parameter.";
            }

            if (isSet && unsetParent != null)
            {
                string parentError = "The argument \"" + strippedTag + "\" should not be set without its parent argument \"" + unsetParent + "\" being set.";    
                if (error == null)
                {
                    error = parentError;
                }
                else
                {
                    error += "\n\r" + parentError;
                }
            }

            // The first unset tagged ancestor name is passed down. Every set descendant below it
            // is then reported as set without that parent.
            if (!isSet && tag != null && unsetParent == null)
            {
                unsetParent = strippedTag;
            }

            BUAArgParser child = this.firstChild;

            string allChildren = null;
            string setChildren = null;
            int childrenSet = 0;
            string childError;

            while (child != null)
            {
                // The exclusive flag passed down is this node's, not the inherited one, so only
                // direct children of an exclusive group are exempt from the mandatory check.
                childError = child.CheckSyntax(unsetParent, isExclusiveGroup);
                if (childError != null)
                {
                    if (error == null)
                    {
                        error = childError;
                    }
                    else
                    {
                        error += "\n\r" + childError;
                    }
                }

                // Children with null tags add an empty name to these lists.
                if (isExclusiveGroup)
                {
                    if (allChildren == null)
                    {
                        allChildren = child.strippedTag;
                    }
                    else
                    {
                        allChildren += ", " + child.strippedTag;
                    }

                    if (child.isSet)
                    {
                        childrenSet++;

                        if (setChildren == null)
                        {
                            setChildren = child.strippedTag;
                        }
                        else
                        {
                            setChildren += ", " + child.strippedTag;
                        }
                    }
                }

                child = child.nextSibling;
            }

            if (isExclusiveGroup)
            {
                // An optional exclusive group accepts zero set children but never more than one. A
                // mandatory one needs exactly one.
                if (childrenSet == 0 && isMandatory)
                {
                    childError = "One of the following arguments must be specified: " + allChildren;
                    if (error == null)
                    {
                        error = childError;
                    }
                    else
                    {
                        error += "\n" + childError;
                    }
                }
                else if (childrenSet > 1)
                {
                    childError = "Only one of the following arguments can be specified: " + allChildren + ".  But more than one was specified: " + setChildren;
                    if (error == null)
                    {
                        error = childError;
                    }
                    else
                    {
                        error += "\n" + childError;
                    }
                }
            }

            Logger.Debug("Exiting method {0}", logString);

            return error;
        } // BUAArgParser.CheckSyntax().


        ///<summary>
        /// Set the arguments.  Throws a ApplicationException if there is a syntax error.
        /// Returns an array of arguments with the recognized BUAArgParser arguments removed.
        /// </summary>
        public virtual string[] ProcessArgs(string[] arguments)
        {
            string logString = string.Format("BUAArgParser.ProcessArgs(arguments) for \"{0}\"", tag);
            Logger.Debug("Entering method {0}", logString);

            // Sized for the worst case where nothing matches, then trimmed below.
            string[] buaArguments = new string[arguments.Length];
            int buaArgumentsFound = 0;
            string argumentLog = "Arguments parsed by client:";

            for (int i=0; i < arguments.Length; i++)
            {
                // Every word is tried as a tag first. A value that happens to equal a known tag is
                // taken as that tag unless it follows a valued argument.
                BUAArgParser argumentToSet = this.FindMatch(arguments[i], true);
                if (argumentToSet != null)
                { 
                    argumentToSet.isSet = true;
                    argumentLog += " " + arguments[i];

                    if (!argumentToSet.isFlag)
                    { // not a flag - parameter value is expected - grab the next bit too
                        // The next word is taken as the value unless it starts with '-' and has no
                        // space. So "-x -y" leaves "-y" as an argument, but a quoted "-y z" is
                        // taken as a value. An empty next word is not a value.
                        if (i < arguments.Length - 1 && arguments[i + 1].Length > 0
                            && (arguments[i + 1][0] != '-'    // So you can do a "-value -nada" with out confusing it with a value of "-nada."
                                || arguments[i + 1].IndexOf(' ') > -1))  // So you can do my.exe -valueToSet "-value" or even "-nada", but not some subset of it like "-nad."
                        {
                            i++; // Skip the parameter value.
                            // Masked values never reach the log. The unmasked value is still
                            // stored for GetValue.
                            argumentLog += " " + (argumentToSet.maskArgumentValue ? "*****" : arguments[i]);
                            // A repeated valued argument overwrites the earlier value. A repeated
                            // flag just stays set.
                            argumentToSet.parameterValue = arguments[i].Trim(); // remove leading and trailing white spaces
                        }
                    }
                }
                else
                {
                    buaArguments[buaArgumentsFound] = arguments[i];
                    buaArgumentsFound++;
                }
            }

            if (buaArgumentsFound > 0)
            {
                string[] trimmedBUAArguments = new string[buaArgumentsFound];
                Array.Copy(buaArguments, trimmedBUAArguments, buaArgumentsFound);
                buaArguments = trimmedBUAArguments;
            }
            else
            {
                // Callers get null, not an empty array, when every word was recognized.
                buaArguments = null;
            }

            Logger.Debug(argumentLog);
            Logger.Debug("Number of arguments left over for server to process: {0}", buaArgumentsFound);

            // Check the syntax - this will throw an exception if there was a syntax error
            string syntaxError = this.CheckSyntax(null, false);
            if (syntaxError != null)
            {
                throw new ApplicationException("One or more syntax errors have been encountered:\n" + syntaxError);
            }


            Logger.Debug("Exiting method {0}", logString);

            return buaArguments;

        } // BUAArgParser.ProcessArgs().  
 

        /// <summary>
        /// returns the parameter value for the flag specified.
        /// returns null if there if this flag was not specified, or if it is the
        /// root node.
        /// </summary>
        public virtual string GetValue(string tag)
        {
            string logString = string.Format("BUAArgParser.GetValue({1}) for \"{0}\"", this.tag, tag);
            Logger.Debug("Entering method {0}", logString);

            // This only throws when called on the flag node itself. Asking through a parent for a
            // flag's tag reaches this check on the child and throws there too.
            if (isFlag && tag.Equals(this.tag))
            {
                string error = "Cannot call GetValue on a flag for " + tag;
                throw new ApplicationException(error);
            }

            // Unset branches are pruned, so a value under an unset parent is not returned even if
            // it was parsed.
            if (!isSet && this.tag != null)
            {
                Logger.Debug("Exiting method {0}", logString);

                return null;
            }

            // The lookup compares against the full tag text and is case-sensitive, unlike
            // FindMatch. Callers must pass exactly the string given when the argument was added,
            // for example "-lookdir x:/temp".
            if (tag.Equals(this.tag))
            {
                Logger.Debug("Exiting method {0}", logString);

                return parameterValue;
            }

            // The first non-null value found in depth-first order is returned. A set argument
            // without a value gives null, the same as unset.
            for (BUAArgParser child = firstChild; child != null; child = child.nextSibling)
            {
                string tagValue = child.GetValue(tag);
                if (tagValue != null)
                {
                    Logger.Debug("Exiting method {0}", logString);

                    return tagValue;
                }
            }

            Logger.Debug("Exiting method {0}", logString);

            return null;
        } // BUAArgParser.GetValue().


        /// <summary>
        /// returns true if the flag with the given tag is set , false otherwise.
        /// </summary>
        public virtual bool IsSet(string tag)
        {
            string logString = string.Format("BUAArgParser.IsSet({1}) for \"{0}\"", this.tag, tag);
            Logger.Debug("Entering method {0}", logString);

            if (!isSet && this.tag != null)
            {
                Logger.Debug("Exiting method {0}", logString);

                return false;
            }

            BUAArgParser child;
            // This compares the full tag text and is case-sensitive. A null tag argument matches
            // the root or any untagged group that is reached.
            if (this.tag == tag)
            {
                Logger.Debug("Found set argument with matching tag");

                Logger.Debug("Exiting method {0}", logString);

                return true;
            }

            for (child = this.firstChild; child != null; child = child.nextSibling)
            {
                if (child.IsSet(tag))
                {
                    Logger.Debug("Exiting method {0}", logString);

                    return true;
                }
            }

            Logger.Debug("Exiting method {0}", logString);

            return false;

        } // BUAArgParser.IsSet().


        /// <summary>
        /// recursively goes through each argument and "unsets" each one.
        /// If an argument is specified only that argument and its children are reset.
        /// </summary>
        public virtual void Reset(string argumentToReset)
        {
            string logString = string.Format("BUAArgParser.Reset() for \"{0}\"", tag);
            Logger.Debug("Entering method {0}", logString);

            // doesn't reset an unset arg
            if (!isSet && tag != null)
            {
                Logger.Debug("Exiting method {0}", logString);

                return;
            }

            // Once the named argument is reached, null is passed down, so that node and all its
            // set descendants are cleared. With null from the start, the whole set tree is
            // cleared.
            if (argumentToReset != null && argumentToReset.Equals(this.tag))
            {
                argumentToReset = null;
            }

            if (argumentToReset == null)
            {
                // reset the arg
                if (!isFlag)
                {
                    this.parameterValue = null;
                }

                this.isSet = false;
            }

            Logger.Debug("{0} has been reset.",tag);

            // now with the children
            for (BUAArgParser child = this.firstChild; child != null; child = child.nextSibling)
            {
                child.Reset(argumentToReset);
            }

            Logger.Debug("Exiting method {0}", logString);

        } // BUAArgParser.Reset().


        /// <summary>
        /// Returns the help of the whole tree when tag is null, otherwise the help of the argument
        /// that FindMatch finds for the tag with its children, or null when none matches.
        /// </summary>
        public virtual string GetHelp(string tag, string indent)
        {
            string logString = string.Format("BUAArgParser.GetHelp({0}) for \"{1}\"", tag, this.tag);
            Logger.Debug("Entering method {0}", logString);

            BUAArgParser argument = (tag == null) ? this : this.FindMatch(tag, true);
            if (argument == null)
            {
                Logger.Debug("Exiting method {0}", logString);

                return null;
            }

            StringBuilder help = new StringBuilder();
            argument.AppendHelp(help, indent, indent);

            Logger.Debug("Exiting method {0}", logString);

            return help.ToString().TrimEnd('\n');
        } // BUAArgParser.GetHelp().


        /// <summary>
        /// Adds one line for this argument, its tag and help text or the help text alone for an
        /// untagged group, then the lines of its children one indent further in. The root has
        /// neither, so its children start at the current indent.
        /// </summary>
        private void AppendHelp(StringBuilder help, string currentIndent, string indent)
        {
            string childIndent = currentIndent;
            if (tag != null || helpString != null)
            {
                help.Append(currentIndent).Append((tag == null) ? helpString : tag + "  " + helpString).Append('\n');
                childIndent = currentIndent + indent;
            }

            for (BUAArgParser child = this.firstChild; child != null; child = child.nextSibling)
            {
                child.AppendHelp(help, childIndent, indent);
            }
        } // BUAArgParser.AppendHelp().


        /// <summary>
        /// Throws an ApplicationException if one of the headers matches the tag of an argument.
        /// </summary>
        public virtual void CheckColumnHeaders(string[] headers)
        {
            string logString = string.Format("BUAArgParser.CheckColumnHeaders() for \"{0}\"", tag);
            Logger.Debug("Entering method {0}", logString);
            char[] quoteInTrimChars = {'\"'};

            if (strippedTag != null)
            {
                string trimmedStrippedTag;

                // Only one leading '-' or '/' is removed from each side. "-Add" and "/Add" both
                // match a header "Add". The comparison is case-sensitive.
                if (strippedTag[0] == '-' || strippedTag[0] == '/')
                    trimmedStrippedTag = strippedTag.Substring(1);
                else
                    trimmedStrippedTag = strippedTag;

                for (int i = 0; i < headers.Length; i++)
                {
                    // Surrounding spaces and double quotes are removed before comparing, so the
                    // header "\"-Add\"" is caught too.
                    string headerToCheckFor = headers[i].Trim().Trim(quoteInTrimChars);

                    if (headerToCheckFor.Length > 0 && (headerToCheckFor[0] == '-' || headerToCheckFor[0] == '/'))
                    {
                        headerToCheckFor = headerToCheckFor.Substring(1);
                    }

                    if (trimmedStrippedTag.Equals(headerToCheckFor))
                    { //someone tried to include a field that we're blocking
                        string error = "A dissallowed column heading was found in the input file: " + headers[i];
                        throw new ApplicationException(error);
                    }
                }
            }

            // Headers are checked against every argument in the tree, set or not, and the first
            // hit throws.
            for (BUAArgParser child = firstChild; child != null; child = child.nextSibling)
            {
                child.CheckColumnHeaders(headers);
            }

            Logger.Debug("Exiting method {0}", logString);
        } // BUAArgParser.CheckColumnHeaders().
    } //  class BUAArgParser
} // namespace VelneTro.BRK.BESUserAdminClient
