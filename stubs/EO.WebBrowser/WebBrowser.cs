// Stand-in for EO.WebBrowser (a browser engine, not served by any registry here). It renders no
// page: it keeps what it is given and lets the code run.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EO.WebBrowser
{
    public static class Runtime
    {
        public static void AddLicense(string license)
        {
        }
    }

    public class JSExtInvokeArgs : EventArgs
    {
        public JSExtInvokeArgs(object[] arguments)
        {
            Arguments = arguments;
        }

        public object[] Arguments { get; private set; }
    }

    public delegate void JSExtInvokeHandler(object sender, JSExtInvokeArgs e);
}

namespace EO.WebBrowser.Wpf
{
    [ContentProperty("WebView")]
    public class WebControl : ContentControl
    {
        public WebView WebView { get; set; }
    }

    public class WebView : FrameworkElement
    {
        public string Url { get; set; }

#pragma warning disable 67
        public event JSExtInvokeHandler JSExtInvoke;
#pragma warning restore 67

        public object EvalScript(string script)
        {
            return null;
        }
    }
}
