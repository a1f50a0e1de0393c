namespace GarmeRia.UI.PagesWithSubviews.Controllers
{
    /// <summary>
    /// Controller of a <see cref="Pages.BodyPage"/>: a body with the loading overlay and alert
    /// slots over it.
    /// </summary>
    public class BodyPageController : PageBaseController
    {
    }
}
