namespace CATI.Core.UI.Pages.Login {
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("UI\\Pages\\Login\\ProfileInfoLanguagesView.xaml")]
    public partial class ProfileInfoLanguagesView : Xamarin.Forms.ContentView {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.ContentView ProfileLanguage;
        
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.StackLayout ProficienciesList;
        
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProfileInfoLanguagesView));
            ProfileLanguage = ((Xamarin.Forms.ContentView)(this.FindByName("ProfileLanguage")));
            ProficienciesList = ((Xamarin.Forms.StackLayout)(this.FindByName("ProficienciesList")));
        }
    }
}
