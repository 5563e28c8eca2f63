using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Start of the viewer: shows a Page in the language the host page asks for.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        /// <summary>
        /// The language id comes from the plug-in's initParams entry "languageId" (for example
        /// initParams="languageId=en"); without it "en", the language of languageXML.xml, is used.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string languageId = "en";
            if (e.InitParams.ContainsKey("languageId"))
            {
                languageId = e.InitParams["languageId"];
            }
            this.RootVisual = new Page(languageId);
        }
    }
}
