// Stand-in for the Welririx framework (Welririx.UI.Web.Controls), which is not to be had: the view
// page that shows the top applet and sends it its controls' events, the controls, and commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.State;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A view page. A GET shows the top applet's view (running InitialLoad when it is due); a POST
    /// raises the changes of its edit boxes, the answer to its message box and the clicked control.
    /// When another view is due afterwards, the browser is sent there.
    /// </summary>
    public class Page : System.Web.UI.Page
    {
        internal AppletView View { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AppletHost host = AppletHost.Current(Context);
            VisualApplet applet = host.Top;
            if (applet == null)
                return;
            if (!string.Equals(host.TopAddress, Request.Path, StringComparison.OrdinalIgnoreCase))
                Response.Redirect(host.TopAddress);

            View = applet.Page;
            View.Current = this;
            foreach (EditBox box in All<EditBox>(this).Where(b => b.Required))
                View.Required.Add(box.ID);
            foreach (GroupArea area in All<GroupArea>(this))
                DynamicGUI.Rebuild(area, View);

            Result result = Result.Success;
            try
            {
                if (View.NeedsInitialLoad)
                {
                    View.NeedsInitialLoad = false;
                    result = applet.InitialLoad();
                }
                else if (Request.HttpMethod == "POST")
                {
                    result = RaiseEvents(host, applet);
                }
            }
            catch (Exception ex)
            {
                result = new Result(this, 0L, ResultSeverity.Severe, ex.GetBaseException().Message);
            }
            host.Show(result);

            if (host.Top != applet || applet.Page.NeedsInitialLoad)
                Response.Redirect(host.TopAddress ?? Request.Path);
        }

        private Result RaiseEvents(AppletHost host, VisualApplet applet)
        {
            Result result = Result.Success;
            foreach (EditBox box in All<EditBox>(this).ToList())
            {
                string posted = Request.Form[box.ID];
                if (posted != null && posted != box.Value)
                {
                    View.SetValue(box.ID, posted);
                    result += Raise(host, applet, box);
                }
            }

            CmdShowMessageBox messageBox = View.MessageBox;
            string answer = Request.Form["__answer"];
            if (answer != null && messageBox != null)
            {
                View.MessageBox = null;
                if (messageBox.Callback != null && host.Top == applet)
                    result += messageBox.Callback(answer);
            }

            string source = Request.Form["__source"];
            var control = string.IsNullOrEmpty(source) ? null : FindControl(source) as ViewControl;
            if (control != null && !View.Disabled.Contains(source))
                result += Raise(host, applet, control);
            return result;
        }

        private static Result Raise(AppletHost host, VisualApplet applet, ViewControl control)
        {
            if (host.Top != applet || string.IsNullOrEmpty(control.Handler))
                return Result.Success;
            applet.VContext.SourceID = control.ID;
            return (Result)applet.GetType().GetMethod(control.Handler, Type.EmptyTypes).Invoke(applet, null);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (View == null)
            {
                writer.Write("<!DOCTYPE html><html><body><p>The screen is closed. <a href=\"{0}\">Open it again</a></p></body></html>", ResolveUrl("~/"));
                return;
            }
            writer.Write("<!DOCTYPE html><html><head><title>{0}</title></head><body><h1>{0}</h1><form method=\"post\">", HttpUtility.HtmlEncode(View.Title));
            foreach (string notice in View.Notices.Distinct())
                writer.Write("<p class=\"notice\">{0}</p>", HttpUtility.HtmlEncode(notice));
            View.Notices.Clear();
            if (View.MessageBox != null)
                View.MessageBox.Render(writer);
            base.Render(writer);
            writer.Write("</form></body></html>");
        }

        internal static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control control in root.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (T inner in All<T>(control))
                    yield return inner;
            }
        }
    }

    /// <summary>
    /// A control whose event calls the public method of the applet that Handler names.
    /// </summary>
    public abstract class ViewControl : Control
    {
        public string Handler { get; set; }

        protected AppletView View
        {
            get { return ViewOf(this); }
        }

        internal static AppletView ViewOf(Control control)
        {
            var page = control.Page as Welririx.UI.Web.Controls.Page;
            return page == null ? null : page.View;
        }

        protected void RenderButton(HtmlTextWriter writer, string html)
        {
            writer.Write("<button type=\"submit\" name=\"__source\" value=\"{0}\" id=\"{0}\"{1}>{2}</button>", ID, View.Disabled.Contains(ID) ? " disabled" : "", html);
        }
    }

    public class NavigationBar : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\">", ID);
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    public class Button : ViewControl
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderButton(writer, HttpUtility.HtmlEncode(Text));
        }
    }

    /// <summary>
    /// A label; with a Handler it is clicked like a button. Text set while its view is shown
    /// belongs to the view.
    /// </summary>
    public class Label : ViewControl
    {
        private string _text;

        public bool IsHtml { get; set; } = true;

        public string Text
        {
            get
            {
                object value;
                return View != null && View.Values.TryGetValue(ID, out value) ? Converter.CastToString(value) : _text;
            }
            set
            {
                if (View != null)
                    View.SetValue(ID, value);
                else
                    _text = value;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string html = IsHtml ? Text : HttpUtility.HtmlEncode(Text);
            if (string.IsNullOrEmpty(Handler))
                writer.Write("<span id=\"{0}\">{1}</span>", ID, html);
            else
                RenderButton(writer, html);
        }
    }

    /// <summary>
    /// A text box; a change of its value calls its Handler and drops its validation message.
    /// </summary>
    public class EditBox : ViewControl
    {
        public bool Required { get; set; }

        internal string Value
        {
            get
            {
                object value;
                return View.Values.TryGetValue(ID, out value) ? Converter.CastToString(value) : string.Empty;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string message;
            writer.Write("<input type=\"text\" id=\"{0}\" name=\"{0}\" value=\"{1}\" onchange=\"this.form.submit()\">", ID, HttpUtility.HtmlAttributeEncode(Value));
            if (View.Messages.TryGetValue(ID, out message))
                writer.Write("<span class=\"validation\" id=\"{0}_message\">{1}</span>", ID, HttpUtility.HtmlEncode(message));
        }
    }

    public class GroupArea : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<fieldset id=\"{0}\">", ID);
            foreach (Control control in Controls)
            {
                writer.Write("<div>");
                control.RenderControl(writer);
                writer.Write("</div>");
            }
            writer.Write("</fieldset>");
        }
    }

    /// <summary>
    /// Shows its children in the places {0}, {1}, ... of its format.
    /// </summary>
    public class TextTemplate : Control
    {
        public string Format { get; set; }

        public int Width { get; set; }

        public bool Border { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            var parts = new List<object>();
            foreach (Control control in Controls)
            {
                var text = new System.IO.StringWriter();
                control.RenderControl(new HtmlTextWriter(text));
                parts.Add(text.ToString());
            }
            parts.AddRange(Enumerable.Repeat(string.Empty, 10));
            writer.Write("<div id=\"{0}\" style=\"width:{1}px{2}\">", ID, Width, Border ? ";border:1px solid" : "");
            writer.Write(Format, parts.ToArray());
            writer.Write("</div>");
        }
    }

    /// <summary>
    /// Adds controls to a group area at run time. The view records them, so that they are built
    /// again on each later request of the same view.
    /// </summary>
    public class DynamicGUI
    {
        private readonly GroupArea _area;
        private readonly List<KeyValuePair<string, Func<Control>>> _record = new List<KeyValuePair<string, Func<Control>>>();
        private string _parent;

        public DynamicGUI(GroupArea area)
        {
            _area = area;
            ViewControl.ViewOf(area).Dynamic[area.ID] = _record;
        }

        public void SetParent(string id)
        {
            _parent = id;
        }

        public Result AddTextTemplate(string id, string format, int width, bool border)
        {
            return Add(() => new TextTemplate { ID = id, Format = format, Width = width, Border = border });
        }

        public Result AddLabel(string id, string text, string handler, bool isHtml)
        {
            return Add(() => new Label { ID = id, Text = text, Handler = handler, IsHtml = isHtml });
        }

        private Result Add(Func<Control> create)
        {
            var control = new KeyValuePair<string, Func<Control>>(_parent, create);
            _record.Add(control);
            Build(_area, control);
            return Result.Success;
        }

        internal static void Rebuild(GroupArea area, AppletView view)
        {
            List<KeyValuePair<string, Func<Control>>> record;
            if (view.Dynamic.TryGetValue(area.ID, out record))
                record.ForEach(control => Build(area, control));
        }

        private static void Build(GroupArea area, KeyValuePair<string, Func<Control>> control)
        {
            Control parent = control.Key == null || control.Key == area.ID ? area : area.FindControl(control.Key);
            parent.Controls.Add(control.Value());
        }
    }

    public class GridState
    {
        public List<GridRow> SelectedRows { get; } = new List<GridRow>();
    }

    public class GridRow
    {
        public Dictionary<string, GridCell> Cells { get; } = new Dictionary<string, GridCell>();
    }

    public class GridCell
    {
        public object Value { get; set; }
    }

    public enum MessageBoxType
    {
        OK
    }

    public abstract class Command
    {
        internal abstract void Apply(AppletView view);
    }

    /// <summary>
    /// Shows the message beside its control until the control's value changes.
    /// </summary>
    public class CmdSetValidationMsg : Command
    {
        private readonly string _control;
        private readonly string _message;

        public CmdSetValidationMsg(string control, string message)
        {
            _control = control;
            _message = message;
        }

        internal override void Apply(AppletView view)
        {
            view.Messages[_control] = _message;
        }
    }

    public class CmdSetInternalButtonDisabled : Command
    {
        private readonly string _button;
        private readonly bool _disabled;

        public CmdSetInternalButtonDisabled(string button, bool disabled)
        {
            _button = button;
            _disabled = disabled;
        }

        internal override void Apply(AppletView view)
        {
            if (_disabled)
                view.Disabled.Add(_button);
            else
                view.Disabled.Remove(_button);
        }
    }

    /// <summary>
    /// A message box; the answer the user clicks reaches the callback as args[0].
    /// </summary>
    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxButton
        {
            YesNo,
            OkCancel
        }

        private readonly string _title;
        private readonly string _text;
        private readonly string[] _answers;

        internal CmdShowMessageBox(string title, string text, string[] answers, EventDelegate callback)
        {
            _title = title;
            _text = text;
            _answers = answers;
            Callback = callback;
        }

        internal EventDelegate Callback { get; }

        internal override void Apply(AppletView view)
        {
            view.MessageBox = this;
        }

        internal void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"messageBox\"><b>{0}</b><p>{1}</p>", HttpUtility.HtmlEncode(_title), HttpUtility.HtmlEncode(_text).Replace("\n", "<br>"));
            foreach (string answer in _answers)
                writer.Write("<button type=\"submit\" name=\"__answer\" value=\"{0}\">{0}</button>", answer);
            writer.Write("</div>");
        }
    }
}
