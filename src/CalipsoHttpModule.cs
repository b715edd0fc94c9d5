/*
 * Starts the JavaScript and CSS managers once per application domain and picks a theme for each
 * request. Init runs for every HttpApplication instance, so a static lock and a volatile flag keep
 * the managers from starting twice. The request handler is attached on every Init. It takes the
 * theme id from the configured cookie, or the default theme when there is no cookie, and stores it
 * on CssManager.
 */
using System;
using System.Linq;
using System.Web;
using Bravanex.Web.UI;
using Bravanex.Web.Configuration;

namespace Bravanex.Web
{
    public sealed class CalipsoHttpModule : IHttpModule
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Static and volatile, so every HttpApplication instance in the domain sees the change
        /// once one Init sets it.
        /// </summary>
        private static volatile bool _started;

        private bool Started
        {
            get { return _started; }
            set { _started = value; }
        }
        
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            lock (_lock)
            {
                if (!Started)
                {
                    // Initialize the JavaScriptManager
                    new JavaScriptManager().Start();

                    // Initialize CssManager
                    new CssManager().Start();

                    Started = true;
                }
            }

            // Outside the lock, because each application instance needs its own handler.
            context.BeginRequest += HttpApplication_BeginRequest;
        }

        private void HttpApplication_BeginRequest(object sender, EventArgs e)
        {
            string themeId = null;
            
            // Examine if theme cookie is present
            if (HttpContext.Current.Request.Cookies.AllKeys.Contains(
                CalipsoSection.Current.CssManager.Theming.ThemeCookieName))
            {
                // A present cookie is used as-is, even when its value is empty or names no
                // configured theme.
                themeId = HttpContext.Current.Request.Cookies[
                    CalipsoSection.Current.CssManager.Theming.ThemeCookieName].Value;
            } 
            else 
            {
                themeId = CalipsoSection.Current.CssManager.Theming.Themes.DefaultThemeId;
            }

            // Could cause a race condition, but we cannot lock since the page is processed
            CssManager.CurrentThemeId = themeId;
        }
    }
}
