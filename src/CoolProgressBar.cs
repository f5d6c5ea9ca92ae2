using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using CoolServerControl.CoolControlBase;
using System.ComponentModel;
namespace CoolServerControl
{
    /// <summary>
    /// Progress bar control. It renders hidden child controls, passes its settings to the client
    /// script, and raises OnCompleted when the client posts back through the hidden button.
    /// </summary>
    public class CoolProgressBar : CoolControlBaseClass
    {
        private CoolProgressBarControlState controlState;

        /// <summary>
        /// progress bar outter div width 。
        /// </summary>
        private double _progressBarWidth;
        /// <summary>
        /// Completed Event Delegate。
        /// </summary>
        /// <param name="coolProgressBar"></param>
        /// <param name="progressBarGuid"></param>
        public delegate void Completed(CoolProgressBar coolProgressBar, Guid progressBarGuid);
        /// <summary>
        /// DefaultUrl , you can modify it as you like.
        /// </summary>
        private string DefaultUrl = "~/ProgressBar.UploadHandler.ashx";
        /// <summary>
        /// Image url.
        /// </summary>
        private string imgUrl = "";
        /// <summary>
        /// completed event delegate declare.
        /// </summary>
        private Completed completedHandlers;

        #region ProgressBarGUID

        /// <summary>
        /// Use guid to identify the progressbar this time.
        /// </summary>
        public string ProgressBarGuid { get; set; }

        /// <summary>
        /// is bind event? if bind event. the complete button will be make complete. if not, the is no events be bind. the proceed bar will make
        /// hidden.
        /// </summary>
        [Browsable(true)]
        private bool CompleteEvent { get; set; }
        /// <summary>
        /// Add event
        /// </summary>
        public event Completed OnCompleted
        {
            add
            {
                // Lock-free add. The combined delegate is stored only if the field still holds the
                // value it was read from; otherwise the loop retries with the newer value.
                Completed onCompleted = completedHandlers;
                Completed completed1;
                do
                {
                    completed1 = onCompleted;
                    Completed completed2 = (Completed)Delegate.Combine(completed1, value);
                    onCompleted = System.Threading.Interlocked.CompareExchange<Completed>(ref completedHandlers, completed2, completed1);
                }
                while (onCompleted != completed1);
            }
            remove
            {
                // Same compare-and-retry loop as add, so a concurrent add or remove is never lost.
                Completed onCompleted = completedHandlers;
                Completed completed1;
                do
                {
                    completed1 = onCompleted;
                    Completed completed2 = (Completed)Delegate.Remove(completed1, value);
                    onCompleted = System.Threading.Interlocked.CompareExchange<Completed>(ref completedHandlers, completed2, completed1);
                }
                while (onCompleted != completed1);
            }
        }
        #endregion

        #region "Properties"

        /// <summary>
        /// default class name 
        /// </summary>
        private string className = "w-progress-wrap";
        [DefaultValue("")] // .Net 2.0/3.5 Style
        [Browsable(true)] // .Net 2.0/3.5 Style
        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }

        /// <summary>
        ///  set default empty text for text label.
        /// </summary>
        [DefaultValue("")] // .Net 2.0/3.5 Style
        [Browsable(true)] // .Net 2.0/3.5 Style
        public string DefaultEmptyText { get; set; }
        /// <summary>
        /// Wdith of outter div。
        /// </summary>
        [Browsable(true)]
        public int Width { get; set; }
        /// <summary>
        /// Height of outter div。
        /// </summary>
        [Browsable(true)]
        public int Height { get; set; }

        /// <summary>
        /// Oneday , i want to make scaling.It will have many place to change. so i use a attribute to command it.
        /// </summary>
        [DefaultValue(0)] // .Net 2.0/3.5 Style
        [Browsable(true)] // .Net 2.0/3.5 Style
        public double PercentRate { get; set; }
        /// <summary>
        ///  user , checkup datebase interval.
        /// </summary>
        [DefaultValue(1000)] // Internal resaons. ie: databindingsource
        [Browsable(true)] // .Net 2.0/3.5 Style
        public int Interval { get; set; } = 1000;

        /// <summary>
        /// progress bar label layout .  user can put layout below or inner
        /// </summary>
        [DefaultValue(HorizontalAlign.Center)] // Internal resaons. ie: databindingsource
        [TypeConverter(typeof(HorizontalAlign))] // Just for convinet 
        public string LabelLayout { get; set; }

        /// <summary>
        /// width of progressbar . Very 
        /// </summary>
        public double ProgressBarWidth
        {
            get { return _progressBarWidth; }
            set { _progressBarWidth = value; }
        }
        /// <summary>
        /// default use default value. if user want to modify. the user could change it.
        /// </summary>
        public string RequestUrl
        {
            get
            {
                return DefaultUrl;
            }
            set
            {
                DefaultUrl = value;
            }
        }
        /// <summary>
        /// if you want to hide progress bar . It will be usefull for content layout display design.
        /// but , if you set it to true , You'd better acknowledge what will happen. if process complete. the progressbar div will disply, and the label is no value.
        /// so , just do not set this property. otherwise it will take garment view.
        /// </summary>
        /// <returns></returns>
        [Browsable(true)]
        public bool HideProgressBar
        {
            get { return hideProgressBar; }
            set { hideProgressBar = value; }
        }
        private bool hideProgressBar = true;

        #endregion

        #region private properties
        /// <summary>
        /// operate internal property for DateTimeFormat
        /// </summary>
        private string dtFormat = "yyyyMMddHHmmss";
        /// <summary>
        /// CoolProgressBar Init time, the server time .
        /// </summary>
        private DateTime processStartTime;
        /// <summary>
        /// Progressbar finish in this time.
        /// </summary>
        private DateTime processEndTime;
        /// <summary>
        /// Property operation for total count.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Property operation for processedCount.
        /// </summary>
        private int processedCount;
        #endregion

        #region "Public properties"

        /// <summary>
        /// CoolProgressBar Init time, the server time .
        /// The best way is to copy the databse
        /// </summary>
        public DateTime ProcessStartTime
        {
            get
            {
                string startTime = getStrValFromHidden("ProcessStartTime");
                if (!String.IsNullOrWhiteSpace(startTime))
                {
                    // The hidden field holds the value posted back by the client, which overrides
                    // the server-side setting. An unparsable string becomes DateTime.Now.
                    processStartTime = CoolProgressBarStatus.StringToDateTime(startTime, DatetimeFormat);
                }
                return processStartTime;
            }
            set
            {
                processStartTime = value;
            }
        }

        /// <summary>
        /// end time
        /// </summary>
        public DateTime ProcessEndTime
        {
            get
            {
                string endtime= getStrValFromHidden("ProcessEndTime");
                if (!String.IsNullOrWhiteSpace(endtime))
                {
                    processEndTime = CoolProgressBarStatus.StringToDateTime(endtime, DatetimeFormat);
                }
                return processEndTime;
            }
            set
            {
                processEndTime = value;
            }
        }

        /// <summary>
        /// Progressbar total count 
        /// </summary>
        public int TotalCount
        {
            get
            {
                string total = getStrValFromHidden("TotalCount");
                if (!String.IsNullOrWhiteSpace(total))
                {
                    // Convert.ToInt32 throws FormatException if the posted field is not a number.
                    totalCount = Convert.ToInt32(total);
                }
                return totalCount;
            }
            private set
            {
                totalCount = value;
            }
        }
        /// <summary>
        /// Process count.
        /// if you want to set percentage , you can use this.
        /// </summary>
        public int ProcessedCount
        {
            get
            {
                string processed = getStrValFromHidden("ProcessedCount");
                if (!String.IsNullOrWhiteSpace(processed))
                {
                    processedCount = Convert.ToInt32(processed);
                }
                return processedCount;
            }
            private set
            {
                processedCount = value;
            }
        }

        /// <summary>
        /// We can use internationalization to determin . default is "yyyyMMddHHmmss"
        /// </summary>
        private string DatetimeFormat
        {
            get
            {
                return dtFormat;
            }
            set
            {
                dtFormat = value;
            }

        }
        /// <summary>
        /// there is a default img embedded in the assembly resources.
        /// </summary>
        public string BgImageUrl
        {
            get
            {
                ClientScriptManager cs = this.Page.ClientScript;
                // A page's own image, set through the setter, wins over the embedded default.
                if (!String.IsNullOrEmpty(imgUrl))
                {
                    return imgUrl;
                }
                return cs.GetWebResourceUrl(this.GetType(), "CoolServerControl.Images.CoolProgressBar.progress-bg.gif");
            }
            set { imgUrl = value; }
        }

        /// <summary>
        /// internal property , use to bind complete button click event
        /// </summary>
        private string CompleteBtnUrl { get; set; }

        /// <summary>
        /// Hidden Field Id - Register , will be use in js
        /// </summary>
        private string HiddenFieldId { get; set; }

        /// <summary>
        /// Customizable Template
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl))]
        public ITemplate CustomizableTemplate
        {
            get { return customizableTemplate; }
            set { customizableTemplate = value; }
        }

        /// <summary>
        /// Container 
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlGenericControl customizableDiv { get; set; }

        /// <summary>
        /// Template Html Code
        /// </summary>
        private string CustomTemplateHtml { get; set; }
        #endregion


        #region "Overrides"

        /// <summary>
        /// While run this control , It will generate script Descriptor. And then the ajax machenism will generate descriptor related information.
        /// And the main path will be read by the client.  never change it to private.Just add property if you want to add abilities.
        /// </summary>
        /// <param name="descriptor"></param>
        protected override void AddScriptDescriptors(ScriptControlDescriptor descriptor)
        {
            descriptor.AddProperty("Width", Width);
            descriptor.AddProperty("Height", Height);
            descriptor.AddProperty("ProgressBarGuid", ProgressBarGuid);
            descriptor.AddProperty("ClassName", ClassName);
            descriptor.AddProperty("DefaultEmptyText", DefaultEmptyText);
            descriptor.AddProperty("PercentRate", PercentRate);
            descriptor.AddProperty("Interval", Interval);
            descriptor.AddProperty("LabelLayout", LabelLayout);
            descriptor.AddProperty("ProgressBarWidth", ProgressBarWidth);
            descriptor.AddProperty("RequestUrl", ResolveUrl(RequestUrl)); // the browser can't resolve "~/".
            descriptor.AddProperty("BgImageUrl", BgImageUrl);
            descriptor.AddProperty("CompleteEvent", CompleteEvent);
            descriptor.AddProperty("CompleteBtnUrl", CompleteBtnUrl);
            descriptor.AddProperty("HideProgressBar", HideProgressBar);
            descriptor.AddProperty("HiddenFieldId", HiddenFieldId);
            descriptor.AddProperty("CustomTemplateHtml", CustomTemplateHtml);

            // The four values below come from the hidden field when it holds a full five-part
            // value, so the client receives what it last posted.
            descriptor.AddProperty("ProcessStartTime", ProcessStartTime);
            descriptor.AddProperty("ProcessEndTime", ProcessEndTime);
            descriptor.AddProperty("TotalCount", TotalCount);
            descriptor.AddProperty("ProcessedCount", ProcessedCount);
            descriptor.AddProperty("DatetimeFormat", DatetimeFormat);
        }

        /// <summary>
        /// use reflector tool can found how it works.
        /// </summary>
        /// <param name="scriptReferenceList"></param>
        protected override void AddScriptReferences(IList<ScriptReference> scriptReferenceList)
        {

            scriptReferenceList.Add(new ScriptReference("CoolServerControl.CoolProgressBar.CoolProgressBar.js", GetType().Assembly.FullName));

        }

        /// <summary>
        /// if the control need css , until now ,it will add css file automaticlly to the header.
        /// if there is many similary css file , with the same css name , there will be problems. 
        /// I think maybe there will be problem, because the same class name might be rewrite . now is a problem.
        /// </summary>
        /// <param name="cssReferenceList"></param>
        protected override void AddCssReferences(IList<string> cssReferenceList)
        {
            cssReferenceList.Add("CoolServerControl.Css.CoolProgressBar.CoolProgressBar.css");
        }
        /// <summary>
        /// Rewrite TagKey  used to set outter div tag.default is span
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Span;
            }

        }

        private string getStrValFromHidden(string valueType)
        {
            string rtVal = "";

            // Before OnLoad has added the hidden field at index 0 there are no children, and "" is returned.
            if (Controls.Count > 0 && Controls[0].GetType() == typeof(HiddenField))
            {
                string val = ((HiddenField)Controls[0]).Value;
                // The expected format is "guid|start|end|total|processed". The parts are positional,
                // so an empty part stays in its place.
                string[] vals = val.Split(new string[] { "|" }, StringSplitOptions.None);

                if (vals.Length == 5)
                {
                    switch (valueType)
                    {
                        case "ProgressBarGuid":
                            rtVal = vals[0];
                            break;
                        case "ProcessStartTime":
                            rtVal = vals[1];
                            break;
                        case "ProcessEndTime":
                            rtVal = vals[2];
                            break;
                        case "TotalCount":
                            rtVal = vals[3];
                            break;
                        case "ProcessedCount":
                            rtVal = vals[4];
                            break;
                        default:
                            break;
                    }
                }
            }

            return rtVal;

        }
        /// <summary>
        /// Override page pre render, in order to add css automatically. OR You can manually register css refrence in page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            RegisterCssReferences();
            base.OnPreRender(e);
        }

        private ITemplate customizableTemplate;

        private void btn_Click(object sender, EventArgs e)
        {
            // The GUID passed to handlers comes from control state, not from this hidden-field
            // value. If nothing was saved, it is Guid.Empty.
            ProgressBarGuid = getStrValFromHidden("ProgressBarGuid");

            if (completedHandlers != null)
            {
                completedHandlers(this, controlState.ProgressBarGUID);
            }
        }


        protected override void OnLoad(EventArgs e)
        {
            // The hidden field is added before the button so it stays at Controls[0], where
            // getStrValFromHidden reads it.
            if (!ChildControlsCreated)
            {
                Button btn = new Button();
                // Child IDs are derived from this control's ID. With no ID set they become
                // "CompleteBtn", "Hidden" and "Div", and two such controls would clash.
                btn.ID = this.ID + "CompleteBtn";
                btn.Text = "Complete Button";
                btn.Style.Add(HtmlTextWriterStyle.Display, "none"); // hide complete button.

                HiddenField hidden = new HiddenField();
                hidden.ID = this.ID + "Hidden";
                this.Controls.Add(hidden);

                this.Controls.Add(btn);  // Add the complete button to the container control.

                HiddenFieldId = hidden.ClientID;

                if (customizableTemplate != null)
                {
                    customizableDiv = new System.Web.UI.HtmlControls.HtmlGenericControl();
                    customizableDiv.TagName = "div";
                    customizableDiv.ID = this.ID + "Div";
                    customizableDiv.Style[HtmlTextWriterStyle.Display] = "none";
                    Controls.Add(customizableDiv);
                    // The template is instantiated into a hidden div, and its InnerHtml is sent to
                    // the client as CustomTemplateHtml.
                    customizableTemplate.InstantiateIn(customizableDiv);
                    CustomTemplateHtml = customizableDiv.InnerHtml;
                }

                CompleteEvent = true; // initialize , to change the bool value.otherwise , It will not show at client.
                  
              
                // The handler is attached on every request that creates children, so a postback
                // from the hidden button reaches btn_Click.
                btn.Click += btn_Click;
                
                // The client script invokes this postback reference to fire the button click when
                // the job completes.
                CompleteBtnUrl = Page.ClientScript.GetPostBackEventReference(btn, "");

                EnsureChildControls();
            }
            base.OnLoad(e);
      
        }
        #endregion

        #region "ControlState"

        [Serializable]
        private class CoolProgressBarControlState // To save state.
        {
            public Guid ProgressBarGUID;
        }

        protected override void OnInit(EventArgs e)
        {
            // Register the ControlState member to save its state between 
            // requests, independent of the EnableViewState property.
            this.Page.RegisterRequiresControlState(this);

            // Always call the base class methods. The ScriptControl class 
            // processes its script descriptors in its OnInit method.
            base.OnInit(e);
        }


        /// <summary>
        /// The GUID is kept in control state so it survives postbacks even with view state turned
        /// off. Guid.Parse throws if ProgressBarGuid is not a valid GUID.
        /// </summary>
        protected override object SaveControlState()
        {
            controlState = new CoolProgressBarControlState();
            if (!string.IsNullOrEmpty(ProgressBarGuid))
            {
                controlState.ProgressBarGUID = Guid.Parse(ProgressBarGuid);
            }

            return controlState;
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                controlState = (CoolProgressBarControlState)savedState;
                // After a load, ProgressBarGuid is always a formatted GUID string. An unset GUID
                // round-trips as the all-zero GUID, not as empty.
                ProgressBarGuid = controlState.ProgressBarGUID.ToString();
            }
        }
        #endregion

        /// <summary>
        /// If use Ajax , in order to display progressbar automatically , then you should call this function.
        /// For example , click a button , or fire any events you preset. If you want to refresh the progressbar status, you can call this function.
        /// </summary>
        public void StartProgressBar()
        {
            StringBuilder sb = new StringBuilder();
            // The call waits for the next Sys.Application load, so it also works after partial
            // postbacks. The handler removes itself so it runs only once.
            sb.Append("(function(){var fn=function(){");
            sb.Append(string.Format("$get(\"{0}\").control.OnProgressBarStart();", this.ClientID));
            sb.Append("Sys.Application.remove_load(fn);};Sys.Application.add_load(fn);})();");
            // One key per control: registering twice in one request adds the script only once.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ProgressBarStart" + this.ClientID, sb.ToString(), true);
        }
    }


}
