using System.Reflection;
using System.Resources;

namespace ColorConvert
{
    /// <summary>
    /// Encapsulates the exception messages from the resource file of the assembly
    /// </summary>
    public class ResourceMessages
    {
        /// <summary>
        /// Returns null, not "ERROR", when the key is absent, since GetString returns null for a
        /// missing name; other lookup failures return "ERROR".
        /// </summary>
        public string GetResourceString(string message)
        {
            try
            {
                // A new manager is built on every call; it shares the base name used by
                // CCExceptionMessages.
                ResourceManager resMgr =
                    new ResourceManager("ColorConvert.Resources.CCExceptionMessages", Assembly.GetExecutingAssembly());
                return (resMgr.GetString(message));
            }
            catch (System.Exception)
            {
                return "ERROR";
            }
        }
    }
}
