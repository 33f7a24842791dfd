using System;

namespace DM2WebUI
{   
    //Base class for the Master page
    public class DM2MasterPage
	{	
        /// <summary>
        /// Runs string localization during page initialization.
        /// </summary>
        protected void OnInit(EventArgs e) 
        {   
            LocalizeStrings();
        }
        
        protected internal virtual void LocalizeStrings()
        {
            //Noop.Override in derived class with localized strings
        }

        //To escape javascript code
        protected string EncodeJavaScriptString(string s)
        {
            // Escapes the text through the shared page helper before it is placed in script.
            return DM2Page.EncodeJSString(s);
        }                
	}
}
