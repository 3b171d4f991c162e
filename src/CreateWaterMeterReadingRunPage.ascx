<%@ Control Language="c#" AutoEventWireup="true" Inherits="Welririx.MeterManagement.Water.CreateWaterMeterReadingRunPage" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:CheckBox id="cbUseRoutesImported24Hrs" runat="server" /> Use routes imported in the last 24 hours<br />
Cycle <wx:EditBox id="ebCycle" runat="server" Required="true" /><br />
Route <wx:DropDownBox id="ddlRoute" runat="server" /><br />
Billing cycle days <wx:EditBox id="ebDays" runat="server" /><br />
Formula <wx:EditBox id="ebformulaName" runat="server" /><br />
Compare with <wx:Grid id="grdCompareOptions" runat="server" />
