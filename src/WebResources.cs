using System.Web.UI;

// Each resource that the controls ask for by name must be declared, or ScriptManager and
// GetWebResourceUrl refuse to serve it.
[assembly: WebResource("CoolServerControl.Js.common.jquery-1.9.1.min.js", "text/javascript")]
[assembly: WebResource("CoolServerControl.Js.common.jquery-migrate-1.2.1.js", "text/javascript")]
[assembly: WebResource("CoolServerControl.Js.common.date.js", "text/javascript")]
[assembly: WebResource("CoolServerControl.CoolProgressBar.CoolProgressBar.js", "text/javascript")]
[assembly: WebResource("CoolServerControl.Css.CoolProgressBar.CoolProgressBar.css", "text/css")]
[assembly: WebResource("CoolServerControl.Images.CoolProgressBar.progress-bg.gif", "image/gif")]
