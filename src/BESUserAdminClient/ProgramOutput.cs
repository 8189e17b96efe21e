using System;
using VelneTro.BRK.BRKCommon;

namespace VelneTro.BRK.BESUserAdminClient 
{
    /// <summary>
    /// This is a singleton class, to create an instance of it use
    /// the Instance static method (eg. ProgramOutput.Instance.AddLine(...))
    /// </summary>
    public class ProgramOutput 
    {
        /// <summary>
        /// Lazily created and not synchronized, so the first use from two threads at once could
        /// build two instances.
        /// </summary>
        private static ProgramOutput instance = null;
        private string lastHeader;
        private string output;
    
        /// <summary>
        /// Returns an instance of the program output singleton.
        /// </summary>
        public static ProgramOutput Instance 
        { 
            get 
            { 
                if (instance == null)
                {
                    instance = new ProgramOutput();
                }
                return instance;
            }
            // Replacing the instance drops all collected lines and the last header, and setting
            // null makes the next get create an empty one.
            set // For testing purposes can set your own instance
            {
                instance = value;
            }
        }

        /// <summary>
        /// Protected constructor to ensure singleton status.
        /// </summary>
        protected ProgramOutput() {}

        /// <summary>
        /// Adds the given headers as a new line, unless they are equal to the headers
        /// that were added last, so the same headers are only printed out once.
        /// Passing null ends the current output, so that the next headers are added again.
        /// </summary>
        /// <param name="headers">What to use if needed</param>
        public virtual void AddHeaders(string headers)
        {
            // Null writes nothing. It only forgets the last header, so the next non-null header is
            // printed even if it matches the previous one.
            if (headers == null) 
            { // No headers to add
                if (lastHeader != null) 
                { // Assume we are done with whatever we've been printing out and don't want to print the headers again.
                    lastHeader = null;
                }
            } 
            else if (! headers.Equals(lastHeader)) 
            { // New headers
                lastHeader = headers;
                AddLine(headers);
            } 
        } // AddHeaders().

        /// <summary>
        /// Adds the provided string as a new line to the end of the output to be displayed.
        /// If null is provided the output will be an empty line.
        /// </summary>
        public virtual void AddLine(string line)
        {
            if (line != null) 
            { // Normalize all line breaks to CRLF.
                // CRLF is first collapsed to CR so the second replace does not double it. For
                // example "a\r\nb\rc" becomes "a\rb\rc" and then "a\r\nb\r\nc". A lone LF is left
                // as it is.
                line = line.Replace("\r\n", "\r").Replace("\r", "\r\n");
            }
            // The first line gets no leading separator. A null first line leaves output null, so
            // it is dropped rather than shown as a blank line.
            if (output == null) 
            {
                output = line;
            } 
            else 
            {
                // A null line here appends only the separator, which gives an empty line.
                output = output + "\r\n" + line;
            }
        } // AddLine().

        /// <summary>
        /// Clears all lines from this ProgramOutput.
        /// </summary>
        public virtual void ClearAllLines()
        {
            // The header is cleared as well, so the first header after clearing is printed again.
            lastHeader = output = null;
        } // ClearAllLines()

        /// <summary>
        /// Send the contents of this ProgramOutput to the console.
        /// </summary>
        public virtual void DumpToConsole()
        {
            ConsoleWriter.Instance.WriteLine(output);
        
        } // DumpToConsole()

        /// <summary>
        /// Send the contents of this ProgramOutput to a file with the passed name.
        /// </summary>
        public virtual void DumpToFile(string filename)
        {
            // Output null (nothing added) still opens and writes the file.
            BUAFileWrapper bfw = BUAFileWrapper.Factory;
            bfw.OpenTextFileForWriting(filename);
            bfw.WriteLine(output);
            bfw.CloseFile();
        
        } // DumpToFile()
    } // ProgramOutput

} // namespace VelneTro.BRK.BESUserAdminClient
