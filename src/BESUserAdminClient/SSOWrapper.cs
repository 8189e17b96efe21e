using System;
using System.Runtime.InteropServices;
using System.Text;
using VelneTro.BRK.BRKCommon;

namespace VelneTro.BRK.BESUserAdminClient
{
    /// <summary>
    /// Singelton wrapper class for underlying SSO library, SSOLib.DLL.
    /// </summary>
    public class SSOWrapper
    {
        /// <summary>
        /// Only the setter stores a value here.
        /// </summary>
        private static SSOWrapper instance = null;

        /// <summary>
        /// Constructor is protected to make this a singleton.
        /// </summary>
        protected SSOWrapper()
        {
            ;
        } // SSOWrapper.SSOWrapper().


        /// <summary>
        /// Access to the singleton SSOWrapper class.
        /// </summary>
        public static SSOWrapper Factory
        {
            get
            {
                // When no instance was set, every get builds a new object, so calls do not share
                // state.
                if (instance == null)
                {
                    return new SSOWrapper();
                }

                return instance;
            }

            set  // use to unit test
            {
                instance = value;
            }
        } // SSOWrapper.Factory.


        /// <summary>
        /// Get the SSO token from Windows.
        /// </summary>
        public virtual int GetSPNEGOTokenForPrincipal(string principleName, StringBuilder lpzTokenBuffer, int BufferSize)
        {
            // The call is passed straight to the native library. The caller supplies
            // lpzTokenBuffer and BufferSize unchanged, and the return code comes from the native
            // library.
            return getSPNEGOTokenForPrincipal(principleName, lpzTokenBuffer, BufferSize);
        } // SSOWrapper.GetSPNEGOTokenForPrincipal().
        
        #region Unmanaged code pinvoke declarations

        /// <summary>
        /// getSPNEGOTokenForPrincipal method to get Windows SSO Token.
        /// </summary>
        [DllImport("SSOLib.dll", CharSet=CharSet.Unicode)]
        static extern Int32 getSPNEGOTokenForPrincipal(string principleName, StringBuilder lpzTokenBuffer, Int32 BufferSize);

        #endregion Unmanaged code pinvoke declarations
    } // SSOWrapper.


} // namespace VelneTro.BRK.BESUserAdminClient
