using Android.App;
using Android.Content.PM;
using Android.OS;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Zenvador.NormeTia.Core;
using Zenvador.NormeTia.Core.Interfaces;
using Zenvador.NormeTia.Core.Services;
using Zenvador.NormeTia.Core.Services.Authentication;
using Zenvador.NormeTia.Droid.Services;

namespace Zenvador.NormeTia.Droid
{
    [Activity(Label = "NormeTia", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            // The map pages place their bottom sheets from the screen's height.
            App.screenHeight = (int)Device.Info.ScaledScreenSize.Height;

            // The container is built before the App, whose pages resolve the services.
            var builder = new ContainerBuilder();
            builder.RegisterCoreDependencies();
            builder.RegisterType<FileHelperService>().As<IFileHelperService>().SingleInstance();
            builder.Publish();

            DependencyService.Register<IImageResizer, ImageResizer>();
            DownloadService.Subscribe();

            // MSAL's interactive sign-in needs the activity as its parent.
            IoC.Container.Resolve<IAuthenticationService>().SetParent(this);

            LoadApplication(new App());
        }
    }
}
