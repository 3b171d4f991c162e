// Stand-in for the Welririx framework's applet host: the applet base class, its page of client
// commands, its components and its events. It reads the view (.ascx) into real System.Web.UI
// controls, keeps the posted form and the state in the user's session, and records the search
// window or child applet that is open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] p_Parms);
}

namespace Welririx.UI.Web
{
    /// <summary>The page of an applet: it queues the client commands.</summary>
    public class AppletPage
    {
        private readonly Hashtable m_Form;
        private readonly List<ClientCommand> m_Commands = new List<ClientCommand>();

        public AppletPage(Hashtable p_Form) { m_Form = p_Form; }

        public Result AddCommand(ClientCommand p_Command)
        {
            m_Commands.Add(p_Command);
            return Result.Success;
        }

        /// <summary>Runs the queued commands in the form as the browser would, and hands them over.</summary>
        public List<ClientCommand> RunCommands()
        {
            List<ClientCommand> commands = new List<ClientCommand>(m_Commands);
            m_Commands.Clear();
            commands.ForEach(command => command.Run(m_Form));
            return commands;
        }
    }

    /// <summary>The components an applet keeps by ID.</summary>
    public class ComponentList
    {
        private readonly Hashtable m_Components = new Hashtable();
        public void Add(object p_Component, string p_sId) { m_Components[p_sId] = p_Component; }
        public object GetByID(string p_sId) { return m_Components[p_sId]; }
    }

    /// <summary>An applet shown inside a page of the web application.</summary>
    public abstract class ContainedVisualApplet
    {
        private Control m_View;
        private EventDelegate m_OnClose;

        public User CurrentUser { get; set; }
        /// <summary>The folder of the views; by default the folder the assemblies run from.</summary>
        public string PagePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public string ControlDecorator { get; private set; }
        /// <summary>The posted form: control values by decorated name.</summary>
        public Hashtable ControlValues { get; } = new Hashtable();
        /// <summary>Control attributes by decorated name and attribute, as "name.Enabled".</summary>
        public Hashtable ControlAttributes { get; } = new Hashtable();
        public AppletPage Page { get; private set; }
        /// <summary>The search window or child applet that is open, and what it was given.</summary>
        public string OpenedWindow { get; private set; }
        public object[] OpenedParms { get; private set; }
        protected ComponentList CompList { get; } = new ComponentList();
        protected abstract string PageUrl { get; }

        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int p_TaskKey, object p_Parent, bool p_bContained, bool p_bVisible)
        {
            ControlDecorator = p_Id + "_";
            Page = new AppletPage(ControlValues);
            return SetDefaultValues();
        }

        protected virtual Result SetDefaultValues() { return Result.Success; }

        protected virtual Result InitialLoad() { return Result.Success; }

        protected virtual void CleanUpStateSettings() { }

        /// <summary>Loads the page: builds the view's controls, runs InitialLoad on them and posts
        /// their values into the form. After that every event is a callback, with no controls.</summary>
        public Result LoadPage(out Control p_View)
        {
            string page = File.ReadAllText(PageUrl);
            m_View = (Control)Activator.CreateInstance(FindType(Regex.Match(page, "Inherits=\"([^\"]+)\"").Groups[1].Value));
            foreach (Match register in Regex.Matches(page, "TagPrefix=\"(\\w+)\" Namespace=\"([^\"]+)\" Assembly=\"([^\"]+)\""))
            {
                foreach (Match tag in Regex.Matches(page, "<" + register.Groups[1].Value + ":(\\w+)([^>]*)>"))
                {
                    Control control = (Control)Activator.CreateInstance(Type.GetType(
                        register.Groups[2].Value + "." + tag.Groups[1].Value + ", " + register.Groups[3].Value, true));
                    foreach (Match attribute in Regex.Matches(tag.Groups[2].Value, "(\\w+)=\"([^\"]*)\""))
                    {
                        PropertyInfo property = control.GetType().GetProperty(attribute.Groups[1].Value,
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (property != null)
                        {
                            property.SetValue(control, Convert.ChangeType(attribute.Groups[2].Value, property.PropertyType));
                        }
                    }
                    m_View.Controls.Add(control);
                }
            }
            Result result = InitialLoad();
            foreach (FieldControl control in m_View.Controls.OfType<FieldControl>())
            {
                string name = GetDecoratedName(control.ID);
                ControlValues[name] = control.Value;
                ControlAttributes[name + ".Enabled"] = control.Enabled;
                ControlAttributes[name + ".Required"] = control.Required;
            }
            p_View = m_View;
            m_View = null;
            return result;
        }

        /// <summary>Closes the page.</summary>
        public void Close() { CleanUpStateSettings(); }

        /// <summary>Closes the open search window or child applet with what the user chose.</summary>
        public Result CloseWindow(params object[] p_Values)
        {
            EventDelegate onClose = m_OnClose;
            OpenedWindow = null;
            m_OnClose = null;
            return onClose(p_Values);
        }

        public string GetDecoratedName(string p_sName) { return ControlDecorator + p_sName; }

        /// <summary>An alert for each required control whose value is empty.</summary>
        public virtual Result OnValidate()
        {
            Result result = Result.Success;
            foreach (DictionaryEntry entry in ControlValues)
            {
                if (true.Equals(ControlAttributes[entry.Key + ".Required"]) && Converter.CastToString(entry.Value).Length == 0)
                {
                    result += new Result(this, 0, ResultSeverity.Alert, entry.Key + " is required.");
                }
            }
            return result;
        }

        protected object NewComponent(string p_sTypeName, User p_User = null)
        {
            Type type = FindType(p_sTypeName);
            object component = type == null ? null : Activator.CreateInstance(type);
            if (component is Component)
            {
                ((Component)component).CurrentUser = p_User ?? CurrentUser;
            }
            return component;
        }

        protected Control FindControl(string p_sId) { return m_View == null ? null : m_View.FindControl(p_sId); }

        protected object GetControlValueContaining(string p_sName)
        {
            foreach (DictionaryEntry entry in ControlValues)
            {
                if (((string)entry.Key).Contains(p_sName)) return entry.Value;
            }
            return null;
        }

        /// <summary>Sets the control while the page loads, and the form values whose names contain the name.</summary>
        protected Result SetControlValueContaining(string p_sName, object p_Value)
        {
            FieldControl control = FindControl(p_sName) as FieldControl;
            if (control != null) control.Value = p_Value;
            foreach (string name in ControlValues.Keys.Cast<string>().Where(name => name.Contains(p_sName)).ToList())
            {
                ControlValues[name] = p_Value;
            }
            return Result.Success;
        }

        protected void SetControlValue(string p_sName, object p_Value) { ControlValues[p_sName] = p_Value; }

        protected void SetControlAttribute(string p_sName, string p_sAttribute, string p_sClientAttribute, object p_Value)
        {
            ControlAttributes[p_sName + "." + p_sAttribute] = p_Value;
        }

        protected void SaveStateValue(string p_sName, object p_Value) { CurrentUser.Session[p_sName] = p_Value; }

        protected object GetStateValue(string p_sName) { return CurrentUser.Session[p_sName]; }

        protected void ClearStateValue(string p_sName) { CurrentUser.Session.Remove(p_sName); }

        protected Result OpenGenericSearchWindow(EventDelegate p_OnClose, bool p_bModal, bool p_bSingleSelect)
        {
            return CallChildApplet("GenericSearchWindow", p_OnClose, true);
        }

        protected Result CallChildApplet(string p_sApplet, EventDelegate p_OnClose, bool p_bContained, params object[] p_Parms)
        {
            OpenedWindow = p_sApplet;
            OpenedParms = p_Parms;
            m_OnClose = p_OnClose;
            return Result.Success;
        }

        private static Type FindType(string p_sName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(p_sName)).FirstOrDefault(type => type != null);
        }
    }
}
