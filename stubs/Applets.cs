// Stand-in for the Welririx framework (Welririx.UI.Web*), which is not to be had: the applets,
// their view state and the host that opens, shows and closes them within the ASP.NET session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.State;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] args);

    public class ViewContext
    {
        /// <summary>
        /// The id of the control whose event is being handled.
        /// </summary>
        public string SourceID { get; internal set; }
    }
}

namespace Welririx.UI.Web.Utility
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}

namespace Welririx.UI.Web.State
{
    /// <summary>
    /// What an applet's view shows. It belongs to the applet, so it outlives the page of one
    /// request and keeps what commands and values set while another applet is on top.
    /// </summary>
    public class AppletView
    {
        internal string Url;
        internal string Title;
        internal bool NeedsInitialLoad;
        internal CmdShowMessageBox MessageBox;
        internal Controls.Page Current;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly Dictionary<string, string> Messages = new Dictionary<string, string>();
        internal readonly HashSet<string> Disabled = new HashSet<string>();
        internal readonly HashSet<string> Required = new HashSet<string>();
        internal readonly Dictionary<string, List<KeyValuePair<string, Func<System.Web.UI.Control>>>> Dynamic = new Dictionary<string, List<KeyValuePair<string, Func<System.Web.UI.Control>>>>();
        internal readonly List<string> Notices = new List<string>();

        public Result AddCommand(Command command)
        {
            command.Apply(this);
            return Result.Success;
        }

        /// <summary>
        /// A new value drops the validation message of its control.
        /// </summary>
        internal void SetValue(string name, object value)
        {
            Values[name] = value;
            Messages.Remove(name);
        }
    }
}

namespace Welririx.UI.Web.Controls
{
    public class ComponentList
    {
        private readonly Dictionary<string, object> _components = new Dictionary<string, object>();

        public void Add(object component, string id)
        {
            _components[id] = component;
        }

        public object GetByID(string id)
        {
            object component;
            return _components.TryGetValue(id, out component) ? component : null;
        }
    }

    public abstract class VisualApplet
    {
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public AppletView Page { get; } = new AppletView();

        public ComponentList CompList { get; } = new ComponentList();

        public User CurrentUser { get; } = new User();

        public ViewContext VContext { get; } = new ViewContext();

        internal AppletHost Host { get; set; }

        protected virtual string PageUrl
        {
            get { return null; }
        }

        /// <summary>
        /// The virtual folder of the views.
        /// </summary>
        protected string PagePath
        {
            get { return "~"; }
        }

        protected internal virtual Result SetDefaultValues()
        {
            return Result.Success;
        }

        protected internal virtual void CleanUpStateSettings()
        {
        }

        public virtual Result InitView()
        {
            return Result.Success;
        }

        protected internal virtual Result InitialLoad()
        {
            return Result.Success;
        }

        /// <summary>
        /// Names the view; it is loaded anew, with InitialLoad, when it is shown next.
        /// </summary>
        protected Result SetViewPage(string url)
        {
            Page.Url = url;
            Page.NeedsInitialLoad = true;
            return Result.Success;
        }

        protected Result SetViewTabTitle(string title)
        {
            Page.Title = title;
            return Result.Success;
        }

        protected object NewComponent(string moniker, params object[] args)
        {
            return ServerApplication.NewComponent(moniker, args);
        }

        protected T NewComponent<T>(params object[] args)
        {
            return (T)Activator.CreateInstance(ServerApplication.ComponentType(typeof(T)));
        }

        protected void SaveStateValue(string key, object value)
        {
            _state[key] = value;
        }

        protected object GetStateValue(string key)
        {
            object value;
            return _state.TryGetValue(key, out value) ? value : null;
        }

        protected void ClearStateValue(string key)
        {
            _state.Remove(key);
        }

        protected string LoadLocalString(string key, params string[] args)
        {
            return ServerApplication.Strings.LoadLocalString(key, this, args);
        }

        protected Result OpenMessageBox(string text, EventDelegate callback, CmdShowMessageBox.MessageBoxButton buttons)
        {
            return Page.AddCommand(new CmdShowMessageBox(null, text, buttons == CmdShowMessageBox.MessageBoxButton.YesNo ? new[] { "Yes", "No" } : new[] { "Ok", "Cancel" }, callback));
        }

        protected Result OpenMessageBox(string text, MessageBoxType type, string title)
        {
            return Page.AddCommand(new CmdShowMessageBox(title, text, new[] { "Ok" }, null));
        }

        protected void OpenErrorBox(Exception exception)
        {
            Page.Notices.Add(exception.Message);
        }

        /// <summary>
        /// Opens the child applet with the arguments and shows its view; its CloseView calls back.
        /// </summary>
        protected Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
        {
            var child = (ChildVisualApplet)ServerApplication.NewComponent(moniker);
            child.Callback = callback;
            child.Arguments = args;
            return Host.Open(child);
        }

        protected Result DefaultCloseRule()
        {
            return Host.Close(this, new object[0]);
        }

        /// <summary>
        /// False while a control has a validation message or a required edit box is empty; an
        /// empty one is marked.
        /// </summary>
        protected bool ValidatePageControls()
        {
            foreach (string name in Page.Required.Where(n => Converter.CastToString(GetControlValue(n)).Trim().Length == 0))
                Page.Messages[name] = "A value is required.";
            return Page.Messages.Count == 0;
        }

        protected object GetControlValue(string name)
        {
            object value;
            return Page.Values.TryGetValue(name, out value) ? value : string.Empty;
        }

        protected Result SetControlValue(string name, object value)
        {
            Page.SetValue(name, value);
            return Result.Success;
        }

        protected string GetDecoratedName(string name)
        {
            return name;
        }

        protected System.Web.UI.Control FindControl(string id)
        {
            return Page.Current == null ? null : Page.Current.FindControl(id);
        }
    }
}

namespace Welririx.UI.Web
{
    public class ChildVisualApplet : VisualApplet
    {
        internal EventDelegate Callback { get; set; }

        /// <summary>
        /// The arguments that the calling applet handed to CallChildApplet.
        /// </summary>
        protected internal object[] Arguments { get; internal set; }

        protected Result CloseView(bool ok, params object[] info)
        {
            return Host.Close(this, info);
        }
    }

    /// <summary>
    /// The open applets of one session, the top one shown.
    /// </summary>
    public class AppletHost
    {
        private const string SessionKey = "Welririx.AppletHost";
        private readonly List<VisualApplet> _applets = new List<VisualApplet>();

        public VisualApplet Top
        {
            get { return _applets.LastOrDefault(); }
        }

        public static AppletHost Current(HttpContext context)
        {
            var host = context.Session[SessionKey] as AppletHost;
            if (host == null)
                context.Session[SessionKey] = host = new AppletHost();
            return host;
        }

        internal static AppletHost Start(HttpContext context)
        {
            var host = new AppletHost();
            context.Session[SessionKey] = host;
            var applet = (VisualApplet)ServerApplication.NewComponent(WebConfigurationManager.AppSettings["StartApplet"]);
            host.Show(host.Open(applet));
            return host;
        }

        internal Result Open(VisualApplet applet)
        {
            applet.Host = this;
            _applets.Add(applet);
            Result result = applet.SetDefaultValues();
            return result + applet.InitView();
        }

        /// <summary>
        /// Closes the applet; the one below it is shown again, loaded anew, and its callback gets
        /// the info.
        /// </summary>
        internal Result Close(VisualApplet applet, object[] info)
        {
            applet.CleanUpStateSettings();
            _applets.Remove(applet);
            if (Top != null)
                Top.Page.NeedsInitialLoad = true;
            var child = applet as ChildVisualApplet;
            return child == null || child.Callback == null ? Result.Success : child.Callback(info);
        }

        /// <summary>
        /// The messages of a result go to the view on top.
        /// </summary>
        internal void Show(Result result)
        {
            if (Top != null)
                Top.Page.Notices.AddRange(result.Messages);
        }

        internal string TopAddress
        {
            get { return Top == null ? null : VirtualPathUtility.ToAbsolute(Top.Page.Url); }
        }
    }

    /// <summary>
    /// The site's start address: a new screen with the start applet of Web.config.
    /// </summary>
    public class StartHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Redirect(AppletHost.Start(context).TopAddress, false);
        }
    }
}
