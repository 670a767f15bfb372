// Plain stand-in for the maker's HTML Help viewer wrapper, which can't be had here: no viewer exists,
// so it keeps the help file it was given and writes the file and topic asked for to standard output.
using System;

namespace BelneLia.HtmlHelp.StrongNameInvoke
{
    public class HtmlHelpStrongNameInvoker
    {
        private string helpFile;

        public void HtmlHelpInitWrap(string appName, string externalVersion, string internalVersion, string fileName,
            string productName, string extractorPath, bool debug)
        {
            helpFile = fileName;
        }

        public void HtmlHelpCloseWrap()
        {
            helpFile = null;
        }

        public void HtmlHelpDisplayTopicWrap(string topic)
        {
            Console.WriteLine("HTML Help: file '{0}', topic '{1}'", helpFile, topic);
        }
    }
}
