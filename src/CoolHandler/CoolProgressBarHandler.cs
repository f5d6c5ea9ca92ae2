/*
 * Answers an HTTP request with an XML progress status built from the request's Percentage value,
 * advanced by one point out of a total of 100.
 */
using System;
using System.Web;
using CoolServerControl;

namespace CoolServerControl.CoolHandler
{
    /// <summary>
    /// not use any more
    /// </summary>
    public class CoolProgressBarHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// not use .
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // A missing Percentage converts to 0, so the reply reports 1 of 100; a non-numeric
            // value throws FormatException.
            int percentage = Convert.ToInt32(context.Request["Percentage"]);


            CoolProgressBarStatus status = new CoolProgressBarStatus(new DateTime(2010,9,16,11,29,40),percentage + 1, 100, (percentage + 1) + "%");
            context.Response.ContentType = "text/xml";
            if (status != null)
            {
                context.Response.Write(status.Serialize().OuterXml);                
            }
            context.Response.Flush();
        }

        #endregion
    }


}
