using System.Resources;
using System.Windows;
using TranslationByMarkupExtension;

namespace BrandedSetup
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The wizard's texts come from Strings.resx, before MainWindow opens.
            TranslationManager.Instance.ResourceManager = new ResourceManager("BrandedSetup.Strings", typeof(App).Assembly);
            base.OnStartup(e);
        }
    }
}
