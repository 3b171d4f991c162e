// Stand-in for the Welririx framework's web controls and client commands: the controls are real
// System.Web.UI controls; a client command is queued on the page and run as the browser would.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>A control whose value is posted with the form.</summary>
    public abstract class FieldControl : System.Web.UI.WebControls.WebControl
    {
        public bool Required { get; set; }
        public abstract object Value { get; set; }
    }

    public class EditBox : FieldControl
    {
        public string Text { get; set; } = "";
        public override object Value { get { return Text; } set { Text = Converter.CastToString(value); } }
    }

    public class CheckBox : FieldControl
    {
        public bool Checked { get; set; }
        public override object Value { get { return Checked; } set { Checked = (bool)value; } }
    }

    public class DropDownItem
    {
        public DropDownItem(string p_sText, string p_sValue, string p_sImage)
        {
            Text = p_sText;
            Value = p_sValue;
        }

        public string Text { get; private set; }
        public string Value { get; private set; }
    }

    public class DropDownBox : FieldControl
    {
        public List<DropDownItem> Items { get; } = new List<DropDownItem>();
        public string SelectedItem { get; set; } = "";
        public override object Value { get { return SelectedItem; } set { SelectedItem = Converter.CastToString(value); } }
        public void AddItem(DropDownItem p_Item) { Items.Add(p_Item); }
    }

    public class Grid : FieldControl
    {
        public GridState State { get; set; }
        public override object Value { get { return State; } set { State = (GridState)value; } }
        public void AddData(DataTable p_Data) { State = new GridState(p_Data); }
    }

    /// <summary>The rows of a grid and those selected; a row is keyed by its first column.</summary>
    public class GridState
    {
        public GridState(DataTable p_Data)
        {
            foreach (DataRow row in p_Data.Rows)
            {
                Rows.Add(new GridRow(row));
            }
        }

        public List<GridRow> Rows { get; } = new List<GridRow>();
        public List<GridRow> SelectedRows { get; } = new List<GridRow>();

        /// <summary>Selects the rows with these keys, and no others.</summary>
        public void Select(IEnumerable p_Keys)
        {
            HashSet<string> keys = new HashSet<string>(p_Keys.Cast<object>().Select(Converter.CastToString));
            SelectedRows.Clear();
            SelectedRows.AddRange(Rows.Where(row => keys.Contains(Converter.CastToString(row.Data[0]))));
        }

        public class GridRow
        {
            public GridRow(DataRow p_Data)
            {
                Data = p_Data;
                Cells = new GridCellCollection(p_Data);
            }

            public DataRow Data { get; private set; }
            public GridCellCollection Cells { get; private set; }
        }
    }

    public class GridCellCollection
    {
        private readonly DataRow m_Row;
        public GridCellCollection(DataRow p_Row) { m_Row = p_Row; }
        public GridCell GetByInternalColumnID(string p_sColumn) { return new GridCell { Value = m_Row[p_sColumn] }; }
    }

    public class GridCell
    {
        public object Value { get; set; }
    }

    /// <summary>A command the page sends to the browser.</summary>
    public abstract class ClientCommand
    {
        private readonly object[] m_Args;
        protected ClientCommand(params object[] p_Args) { m_Args = p_Args; }
        protected string Control { get { return (string)m_Args[0]; } }

        /// <summary>Does in the posted form what the browser does with the command.</summary>
        public virtual void Run(Hashtable p_Form) { }

        public override string ToString()
        {
            return GetType().Name + "(" + string.Join(", ", m_Args.Select(arg => arg is ICollection
                ? string.Join(",", ((ICollection)arg).Cast<object>()) : Converter.CastToString(arg))) + ")";
        }
    }

    public class CmdClearDropDownBox : ClientCommand
    {
        public CmdClearDropDownBox(string p_sControl) : base(p_sControl) { }
    }

    public class CmdAddDropDownSelection : ClientCommand
    {
        public CmdAddDropDownSelection(string p_sControl, string p_sText, string p_sValue) : base(p_sControl, p_sText, p_sValue) { }
    }

    public class CmdSetDropDownBoxSelectedValue : ClientCommand
    {
        private readonly string m_sValue;
        public CmdSetDropDownBoxSelectedValue(string p_sControl, string p_sValue) : base(p_sControl, p_sValue) { m_sValue = p_sValue; }
        public override void Run(Hashtable p_Form) { p_Form[Control] = m_sValue; }
    }

    public class CmdSetFocus : ClientCommand
    {
        public CmdSetFocus(string p_sControl) : base(p_sControl) { }
    }

    public class CmdSelectMultipleGridRows : ClientCommand
    {
        private readonly ArrayList m_Keys;
        public CmdSelectMultipleGridRows(string p_sControl, ArrayList p_Keys, bool p_bSelect, bool p_bRaiseEvent) : base(p_sControl, p_Keys, p_bSelect, p_bRaiseEvent) { m_Keys = p_Keys; }
        public override void Run(Hashtable p_Form) { ((GridState)p_Form[Control]).Select(m_Keys); }
    }
}
