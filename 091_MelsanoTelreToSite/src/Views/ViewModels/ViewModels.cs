// The namespace of the site's view models, which FaceTecSdkFilesController imports; the built code uses none of
// its types (the older MVC views that had them are not in the tree).
namespace Melsano.TelreTo.Site.Views.ViewModels
{
}
