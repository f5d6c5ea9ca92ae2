using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web;
using System.Collections;
using System.Web.UI.HtmlControls;


namespace CoolServerControl.CoolControlBase
{
    /// <summary>
    /// Base for script controls that ship embedded jQuery and date scripts. Subclasses supply their
    /// descriptor properties, extra script references and stylesheet resource names.
    /// </summary>
    public abstract class CoolControlBaseClass:ScriptControl
    {

        protected IList<string> cssReferenceList;
        protected abstract void AddScriptDescriptors(ScriptControlDescriptor descriptor);
        protected abstract void AddScriptReferences(IList<ScriptReference> scriptReferenceList);
        protected abstract void AddCssReferences(IList<string> cssReferenceList);

        public CoolControlBaseClass()
        {
            cssReferenceList = new List<string>();
        }

        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {

            IList<ScriptReference> list = new List<ScriptReference>();

            // The common scripts are added before the subclass's own references, so the control
            // script loads after jQuery and can rely on it.
            list.Add(new ScriptReference("CoolServerControl.Js.common.jquery-1.9.1.min.js", GetType().Assembly.FullName));

            list.Add(new ScriptReference("CoolServerControl.Js.common.jquery-migrate-1.2.1.js", GetType().Assembly.FullName));

            list.Add(new ScriptReference("CoolServerControl.Js.common.date.js", GetType().Assembly.FullName));
                        
            AddScriptReferences(list);

            return list.ToArray();
        }

        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors()
        {
            // The client type name is this control's full .NET type name, so the client script
            // must register a class under that same name.
            var descriptor = new ScriptControlDescriptor(this.GetType().FullName, ClientID);
            AddScriptDescriptors(descriptor);
            yield return descriptor;
        }

        protected void RegisterCssReferences()
        {
            Type controlType = this.GetType();
            ClientScriptManager cs = Page.ClientScript;

            AddCssReferences(cssReferenceList);

            (cssReferenceList as List<string>).ForEach(current =>
            {
                // An empty script block is registered under the resource name to claim that key for
                // this control type, so a second control of the type on the page adds no second link.
                if (cs.IsClientScriptBlockRegistered(controlType, current)) return;
                string webResourceUrl = cs.GetWebResourceUrl(controlType, current);
                cs.RegisterClientScriptBlock(controlType, current, string.Empty, false);
               
                HtmlLink htmlLink = new HtmlLink();
                htmlLink.Href = webResourceUrl;
                htmlLink.Attributes.Add("type", "text/css");
                htmlLink.Attributes.Add("rel","stylesheet");
                
                // A link is added to the page header once per resource, so the page needs a
                // runat="server" head or Header is null.
                this.Page.Header.Controls.Add(htmlLink);
            });

        }

    }
}
