/*
 * Base class for composite controls. The constructor hooks Init so that InitControls,
 * AddEventHandlers and SetControlStyle run in that order. When rendering, except during callbacks,
 * child controls write HTML into a memory buffer. That HTML goes raw into an XmlWriter fragment,
 * and the result is decoded as UTF-8 into the page's writer. Subclasses change the output by
 * overriding the XmlWriter overload of RenderControl.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Bravanex.Web.UI.Controls
{
    public abstract class WebControl : CompositeControl
    {
        public WebControl() {
            Init += new EventHandler(WebControl_Init);
        }

        public Page CurrentPage {
            get {
                return Page;
            }
        }

        protected internal virtual string CommonID {
            get { return string.Empty; }
        }

        /// <summary>
        /// The resource class is the runtime type's name, so each subclass reads its own file; a
        /// non-string resource yields null.
        /// </summary>
        protected string GetResourceString(string key) {
            return HttpContext.GetGlobalResourceObject(
                GetType().Name,
                key) as string;
        }

        protected virtual void InitControls() { }
        protected virtual void AddEventHandlers() { }
        protected virtual void SetControlStyle() { }

        /// <summary>
        /// Sealed, so output can only be changed through the XmlWriter overload; during a callback
        /// nothing at all is written.
        /// </summary>
        public sealed override void RenderControl(HtmlTextWriter writer) {
            if (!Page.IsCallback)
                using (var stream = new MemoryStream()) {
                    using (var xmlWriter = XmlWriter.Create(stream,
                        new XmlWriterSettings() {
                            CloseOutput = true,
                            // UTF-8 without a byte order mark keeps the decoded string free of a
                            // leading BOM character.
                            Encoding = new UTF8Encoding(false),
                            ConformanceLevel = ConformanceLevel.Fragment
                        })) {
                        RenderControl(xmlWriter);
                        xmlWriter.Flush();
                        stream.Position = 0;
                        writer.Write(Encoding.UTF8.GetString(stream.ToArray()));
                    }
                }
        }

        protected virtual void RenderControl(XmlWriter writer) {
            using (var stream = new MemoryStream()) {
                // StreamWriter defaults to UTF-8 without a BOM, which matches the UTF-8 decoding
                // below.
                using (var streamWriter = new StreamWriter(stream)) {
                    using (var htmlWriter = new HtmlTextWriter(streamWriter)) {
                        foreach (Control control in Controls) {
                            control.RenderControl(htmlWriter);
                        }
                        // Without this flush, text still buffered in the writers would be missing
                        // from the buffer.
                        htmlWriter.Flush();
                        stream.Position = 0;
                        // WriteRaw inserts the HTML without escaping it.
                        writer.WriteRaw(
                            Encoding.UTF8.GetString(stream.ToArray()));
                    }
                }
            }
        }

        /// <summary>
        /// The hooks run in a fixed order, so overrides of the later two can rely on InitControls
        /// having run.
        /// </summary>
        private void WebControl_Init(object sender, EventArgs e) {
            InitControls();
            AddEventHandlers();
            SetControlStyle();
        }
    }
}
