/*
 * Defines event data for script errors raised in an MSHTML document, plus a general-purpose event
 * payload. ScriptErrorEventArgs reads the error details once, in its constructor, from the event
 * object of the document's parent window. Handlers can then set Handled and ContinueScripts, which
 * start as false and true.
 */
namespace WpfCommonLib{
	using System;

	using mshtml;

	public class ScriptErrorEventArgs: EventArgs{
		IHTMLDocument2 htmlDocument;
		IHTMLWindow2 htmlWindow;
		IHTMLEventObj2 htmlEventObject;
		int lineNumber;
		int characterNumber;
		int errorCode;
		string errorMessage;
		string url;
		bool handled;
		bool continueScripts;

		private ScriptErrorEventArgs(){}
		public ScriptErrorEventArgs(IHTMLDocument2 htmlDocument){
			try{
				if((this.htmlDocument=htmlDocument)!=null){
					if((htmlWindow=this.htmlDocument.parentWindow)!=null){
						// The details come from the window's current event at construction time.
						// Later changes to that event are not reflected in these args.
						if((htmlEventObject=htmlWindow.@event as IHTMLEventObj2)!=null){
							lineNumber=(int)htmlEventObject.getAttribute("errorLine", 0);
							characterNumber=(int)htmlEventObject.getAttribute("errorCharacter", 0);
							errorCode=(int)htmlEventObject.getAttribute("errorCode", 0);
							errorMessage=htmlEventObject.getAttribute("errorMessage", 0) as string;
							url=htmlEventObject.getAttribute("errorUrl", 0) as string;
						}
						else{
							lineNumber=characterNumber=errorCode=-1;
							errorMessage=url=null;
						}
					}
					else{
						lineNumber=characterNumber=errorCode=-1;
						errorMessage=url=null;
					}
				}
				else{
					lineNumber=characterNumber=errorCode=-1;
					errorMessage=url=null;
				}
			}
			catch{
				// A value of -1 in every numeric field, with null strings, marks that no details
				// were read. This happens when the document, window or event is null, or when any
				// attribute read or int cast throws.
				lineNumber=characterNumber=errorCode=-1;
				errorMessage=url=null;
			}
			handled=false;
			continueScripts=true;
		}

		public bool Handled{
			get{
				return handled;
			}
			set{
				handled=value;
			}
		}
		public bool ContinueScripts{
			get{
				return continueScripts;
			}
			set{
				continueScripts=value;
			}
		}
		public int LineNumber{
			get{
				return lineNumber;
			}
		}
		public int CharacterNumber{
			get{
				return characterNumber;
			}
		}
		public int ErrorCode{
			get{
				return errorCode;
			}
		}
		public string ErrorMessage{
			get{
				return errorMessage;
			}
		}
		public string Url{
			get{
				return url;
			}
		}
		public IHTMLDocument2 HtmlDocument{
			get {
				return htmlDocument;
			}
		}
		public IHTMLWindow2 HtmlWindow {
			get {
				return htmlWindow;
			}
		}
		public IHTMLEventObj2 HtmlEventObject {
			get {
				return htmlEventObject;
			}
		}
	}

	/// <summary>
	/// Carries an arbitrary object in Args, which can be set after construction.
	/// </summary>
	public class HtmlEventProxyEventArgs : EventArgs
	{
		/// <summary>
		/// イベントで用いる情報
		/// </summary>
		public HtmlEventProxyEventArgs() {
		}

		/// <summary>
		/// イベントで用いる情報
		/// </summary>
		public object Args { get; set; }

	}

	/// <summary>
	/// Handler signature for events that pass ScriptErrorEventArgs.
	/// </summary>
	public delegate void ScriptErrorEventHandler(object sender, ScriptErrorEventArgs e);
}
