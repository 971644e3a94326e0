using Microsoft.AspNetCore.Mvc;

namespace Backend.Helpers.HttpBase
{
    /// <summary>
    /// Base of the api/* controllers; JsonResult writes the value as a JSON body with status 200.
    /// </summary>
    public abstract class BaseController : ControllerBase
    {
        protected ActionResult JsonResult(object value)
        {
            return new Microsoft.AspNetCore.Mvc.JsonResult(value);
        }
    }
}
