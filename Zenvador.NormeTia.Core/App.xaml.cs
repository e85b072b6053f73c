namespace Zenvador.NormeTia.Core
{
    public partial class App : global::Xamarin.Forms.Application {
        
        /// <summary>
        /// Static, shared across the app; the constructor leaves it at 0.
        /// </summary>
        public static int screenHeight;
        
        public static int screenWidth;
        
        public static string dbPath;
        
        public App() {
            // Loads the XAML part of the class first.
            this.InitializeComponent();
            // Passes the display density, as float, to the Skia helper before any page is built.
            global::NormeTia.Core.Skia.Helpers.SkiaHelper.Initialize(((float)(global::Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density)));
            global::Xamarin.Forms.Application application = global::Xamarin.Forms.Application.Current;
            // Root page: slide-out menu in Master, content in Detail.
            global::Xamarin.Forms.MasterDetailPage rootPage = new global::Xamarin.Forms.MasterDetailPage();
            rootPage.BackgroundColor = global::Xamarin.Forms.Color.FromHex("2f443e");
            rootPage.Master = new global::Zenvador.NormeTia.Core.Views.MainPage() {
                            // Master must have a Title; "☰" becomes the menu button text.
                            Title = "☰"};
            // Wrapping the map page gives the detail area a bar and a navigation stack.
            global::Xamarin.Forms.NavigationPage navigationPage = new global::Xamarin.Forms.NavigationPage(new global::Zenvador.NormeTia.Core.Views.MapPage() {
                        Title = "NormeTia", 
                        BackgroundColor = global::Xamarin.Forms.Color.FromHex("2f443e")});
            navigationPage.BarBackgroundColor = global::Xamarin.Forms.Color.FromHex("2f443e");
            navigationPage.Title = "NormeTia";
            // One color on root, map page and bar keeps backgrounds uniform.
            navigationPage.BackgroundColor = global::Xamarin.Forms.Color.FromHex("2f443e");
            navigationPage.BarTextColor = global::Xamarin.Forms.Color.FromHex("ffffff");
            rootPage.Detail = navigationPage;
            // Set last, so the tree is complete when shown.
            application.MainPage = rootPage;
        }
        
        protected override void OnStart() {
        }
        
        protected override void OnSleep() {
        }
        
        protected override void OnResume() {
        }
    }
}
