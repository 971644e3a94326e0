/*
 * Declares an MVC action filter, applied as [RequestFilter], whose pre-action hook only calls the
 * base implementation before the action runs.
 */
using Backend.Helpers.HttpBase;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;
using System;
using Microsoft.Extensions.DependencyInjection;
using Backend.Repositories;
using Microsoft.Extensions.Primitives;
using System.Reflection.Metadata;
using Microsoft.AspNetCore.Mvc.ActionConstraints;



namespace Backend.Helpers.HttpBase
{
    /// <summary>
    /// AllowMultiple permits several instances on one target, and AttributeTargets.All lets the
    /// attribute be placed on any element.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RequestFilterAttribute : ActionFilterAttribute
    {
        public RequestFilterAttribute() { }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            base.OnActionExecuting(context);
        }

    }
}
