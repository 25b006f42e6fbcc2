/*
 * Holds JavaScript for a hosted browser to run in a page; scripts that end in a top-level return
 * only work when the caller wraps them in a function body. GET_FORM_HAS_PASS_SCRIPT finds a login
 * form and reports its inputs as tag/val pairs. The first three SSO templates take such a pair
 * back as {0} and {1} to check, fill or submit the matching input. The SSO templates are written
 * for string.Format, which turns {{ and }} into single braces and fills in {0}, {1} and {2]. The
 * other scripts add download links beside embed elements, send blob saves to
 * window.external.SsbpSaveBlob, and time DOM activity.
 */
namespace WpfCommonLib
{
    public static class Script
    {
        /// <summary>
        /// For each embed element with a src, inserts an anchor to that src just before it. This
        /// happens in the top document and in each iframe whose document can be read; reading a
        /// cross-origin frame's document throws, and the empty catch skips that frame. Inside
        /// frames the link's id is set to the src and getElementById(src) is checked first, so
        /// running the script again adds no second link there. The frame branch looks up its
        /// document once per frame at run time, so frames added later are not touched.
        /// </summary>
        public static string GET_EMBED_SCRIPT = @"
var embCount = document.getElementsByTagName('embed').length;
if (embCount > 0)
{
    var embList = document.getElementsByTagName('embed');
    for (var i=0; i < embCount; i++)
    {
        var src = embList[i].getAttribute('src');
        if (src)
        {
            var elem = document.createElement('a');
            elem.href = src;
            var str = document.createTextNode('Please click here to download');
            elem.appendChild(str);
            //document.body.insertBefore(elem, embList[i]);
            embList[i].parentNode.insertBefore(elem, embList[i]);
        }
    }
}
var iframeCount = document.getElementsByTagName('iframe').length;
if (iframeCount > 0)
{
    var iframeList = document.getElementsByTagName('iframe');
    for (var i=0; i < iframeCount; i++)
    {
        var contentDoc = null;
        try { contentDoc = iframeList[i].contentWindow.document; } catch (e) {}
        if (contentDoc)
        {
            embCount = contentDoc.getElementsByTagName('embed').length;
            if (embCount > 0)
            {
                embList = contentDoc.getElementsByTagName('embed');
                for (var k=0; k < embCount; k++)
                {
                    var src = embList[k].getAttribute('src');
                    if (src)
                    {
                        var chk = contentDoc.getElementById(src);
                        if (!chk)
                        {
                            var elem = contentDoc.createElement('a');
                            elem.href = src;
                            elem.id = src;
                            var str = contentDoc.createTextNode('Please click here to download.');
                            elem.appendChild(str);
                            //contentDoc.body.insertBefore(elem, embList[i]);
                            embList[k].parentNode.insertBefore(elem, embList[k]);
                        }
                    }
                }
            }
        }
    }
}
";

        /// <summary>
        /// Scans forms in order and stops at the first one holding a password input that is not
        /// hidden, not aria-hidden="true", and has an id or name. The id is preferred over the
        /// name, and a password input with neither is passed over. In that form it takes the first
        /// text or email input as User and the first submit input as Submit, with the same
        /// id-before-name rule, and returns JSON.stringify of {url, User, Pass, Submit}. For
        /// example, &lt;input type=password name=pw&gt; gives Pass {tag:'name', val:'pw'}. With no
        /// such form the result is ''. Only input elements are searched, so a &lt;button&gt; leaves
        /// Submit empty.
        /// </summary>
        public static string GET_FORM_HAS_PASS_SCRIPT = @"
var formCount = document.getElementsByTagName('form').length;
if (formCount > 0)
{
    var retPassString = '';
    var retPassTag = '';
    var retUserString = '';
    var retUserTag = '';
    var retSubmitString = '';
    var retSubmitTag = '';
    var passFound = false;
    var formList = document.getElementsByTagName('form');
    var passForm;
    for (var i=0; i < formCount && !passFound; i++)
    {
        var elemList = formList[i].getElementsByTagName('input');
        if (elemList.length > 0)
        {
            for (var j=0; j < elemList.length; j++)
            {
                if (elemList[j].type == 'hidden')
                {
                    continue;
                }
                else if (elemList[j].type == 'password')
                {
                    var attr = elemList[j].getAttribute('aria-hidden');
                    if (attr == 'true')
                    {
                        continue;
                    }
                    if (elemList[j].id)
                    {
                        retPassTag = 'id';
                        retPassString = elemList[j].id;
                        passFound = true;
                        passForm = formList[i];
                        break;
                    }
                    else if (elemList[j].name)
                    {
                        retPassTag = 'name';
                        retPassString = elemList[j].name;
                        passFound = true;
                        passForm = formList[i];
                        break;
                    }
                }
            }
        }
    }
    if (passFound)
    {
        var elemList = passForm.getElementsByTagName('input');
        if (elemList.length > 0)
        {
            for (var j=0; j < elemList.length; j++)
            {
                if (elemList[j].type == 'hidden')
                {
                    continue;
                }
                else if (elemList[j].type == 'text' || elemList[j].type == 'email')
                {
                    if (retUserString == '')
                    {
                        if (elemList[j].id)
                        {
                            retUserTag = 'id';
                            retUserString = elemList[j].id;
                        }
                        else if (elemList[j].name)
                        {
                            retUserTag = 'name';
                            retUserString = elemList[j].name;
                        }
                    }
                }
                else if (elemList[j].type == 'submit')
                {
                    if (retSubmitString == '')
                    {
                        if (elemList[j].id)
                        {
                            retSubmitTag = 'id';
                            retSubmitString = elemList[j].id;
                        }
                        else if (elemList[j].name)
                        {
                            retSubmitTag = 'name';
                            retSubmitString = elemList[j].name;
                        }
                    }
                }
            }
            var obj = { url:location.href, User:{ tag:retUserTag, val: retUserString }, Pass:{ tag:retPassTag, val: retPassString }, Submit:{ tag:retSubmitTag, val: retSubmitString } };
            return JSON.stringify(obj);
        }
    }
}
return '';
";

        /// <summary>
        /// Replaces navigator.msSaveBlob and msSaveOrOpenBlob in the top window and in each iframe
        /// whose window is reachable when the script runs. Each replacement reads arguments[0] as a
        /// data URL and, when loading ends, splits it at the first comma. For
        /// 'data:text/plain;base64,QUJD' it passes 'QUJD', the name from arguments[1], and
        /// 'data:text/plain;base64' to window.external.SsbpSaveBlob. The iframe versions are
        /// created by this top-level script, so their window is the top window and they call its
        /// external object.
        /// </summary>
        public static string SET_MSSAVEBLOB = @"
window.navigator.msSaveBlob = function(){
    var arrayBuffer;
    var name = arguments[1];
    var fileReader = new FileReader();
    fileReader.onloadend = function() { 
                            arrayBuffer = this.result;
                            window.external.SsbpSaveBlob(arrayBuffer.substr(arrayBuffer.indexOf(',') + 1), name, arrayBuffer.substr(0, arrayBuffer.indexOf(',')));
                        };
    fileReader.readAsDataURL(arguments[0]);
}
window.navigator.msSaveOrOpenBlob = function(){
    var arrayBuffer;
    var name = arguments[1];
    var fileReader = new FileReader();
    fileReader.onloadend = function() { 
                            arrayBuffer = this.result;
                            window.external.SsbpSaveBlob(arrayBuffer.substr(arrayBuffer.indexOf(',') + 1), name, arrayBuffer.substr(0, arrayBuffer.indexOf(',')));
                        };
    fileReader.readAsDataURL(arguments[0]);
}
var iframeCount = document.getElementsByTagName('iframe').length;
if (iframeCount > 0)
{
    var iframeList = document.getElementsByTagName('iframe');
    for (var i=0; i < iframeCount; i++)
    {
        try{
            var iWindow = iframeList[i].contentWindow;
            if (iWindow)
            {
                iWindow.navigator.msSaveBlob = function(){
                    var arrayBuffer;
                    var name = arguments[1];
                    var fileReader = new FileReader();
                    fileReader.onloadend = function() { 
                                            arrayBuffer = this.result;
                                            window.external.SsbpSaveBlob(arrayBuffer.substr(arrayBuffer.indexOf(',') + 1), name, arrayBuffer.substr(0, arrayBuffer.indexOf(',')));
                                        };
                    fileReader.readAsDataURL(arguments[0]);
                }
                iWindow.navigator.msSaveOrOpenBlob = function(){
                    var arrayBuffer;
                    var name = arguments[1];
                    var fileReader = new FileReader();
                    fileReader.onloadend = function() { 
                                            arrayBuffer = this.result;
                                            window.external.SsbpSaveBlob(arrayBuffer.substr(arrayBuffer.indexOf(',') + 1), name, arrayBuffer.substr(0, arrayBuffer.indexOf(',')));
                                        };
                    fileReader.readAsDataURL(arguments[0]);
                }
            }
        }
        catch (e){}
    }
}
";

        /// <summary>
        /// Watches the body subtree for child, attribute and nested changes, and alerts the elapsed
        /// milliseconds once the DOM has been quiet for over a second. Each mutation stamps
        /// triggered, and the first one starts a 100 ms timer that stops once more than 1000 ms
        /// have passed since the latest stamp. For example, mutations at 0 and 400 ms end near the
        /// 1500 ms tick with an alert of about 1100. mo_status.interval is not set back to null
        /// after clearInterval, so later mutations start no new timer.
        /// </summary>
        public static string CHK_MUTATIONOBSERVER = @"
var mo_status = { interval: null, triggered: null }
, mo = new MutationObserver(function() {
    mo_status.triggered = new Date();
    if (mo_status.interval === null) {
        mo_status.interval = setInterval(function() {
            var now = new Date();
            var elapsed = now.getTime() - mo_status.triggered.getTime();
            if (elapsed > 1000) {
                clearInterval(mo_status.interval);
                alert(elapsed);
            }
        }, 100);
    }
});
mo.observe(document.body, {
childList: true
, attributes: true
, subtree: true
});
";
        #region SSO

        /// <summary>
        /// Returns true as soon as a non-hidden input has attribute {0} exactly equal to {1}, and
        /// false otherwise; with {0}='id' and {1}='pw' it finds &lt;input id=pw&gt;. Unlike
        /// GET_FORM_HAS_PASS_SCRIPT, it does not skip aria-hidden inputs and it searches every
        /// input on the page, not just one form.
        /// </summary>
        public static string CHK_SSO_ELEMENT_VALUE = @"
var elemList = document.getElementsByTagName('input');
var elemCount = document.getElementsByTagName('input').length;
if (elemList && elemCount > 0)
{{
    for (var i=0; i < elemList.length; i++)
    {{
        if (elemList[i].type == 'hidden')
        {{
            continue;
        }}
        //var attr = elemList[i].getAttribute('aria-hidden');
        //if (attr == 'true')
        //{{
        //    continue;
        //}}
        //if (elemList[i].hasAttribute('{0}'))
        //{{
            if (elemList[i].getAttribute('{0}') == '{1}')
            {{
                return true;
            }}
        //}}
    }}
}}
return false;
";

        /// <summary>
        /// Finds the first non-hidden input whose attribute {0} equals {1}, in the same way as
        /// CHK_SSO_ELEMENT_VALUE, and writes {2} into its value. It then dispatches an input event
        /// and a change event, in that order, so page handlers that react to typing or to a change
        /// see the new value. Both events are created with bubbles false, so bubbling-phase
        /// handlers on ancestors do not receive them. Returns true after the first match and false
        /// when nothing matches.
        /// </summary>
        public static string SET_SSO_ELEMENT_VALUE = @"
var elemList = document.getElementsByTagName('input');
var elemCount = document.getElementsByTagName('input').length;
if (elemList && elemCount > 0)
{{
    for (var i=0; i < elemList.length; i++)
    {{
        if (elemList[i].type == 'hidden')
        {{
            continue;
        }}
        //var attr = elemList[i].getAttribute('aria-hidden');
        //if (attr == 'true')
        //{{
        //    continue;
        //}}
        //if (elemList[i].hasAttribute('{0}'))
        //{{
            if (elemList[i].getAttribute('{0}') == '{1}')
            {{
                elemList[i].value = '{2}';
                var evt2 = document.createEvent('HTMLEvents');
                evt2.initEvent('input', false, true);
                elemList[i].dispatchEvent(evt2);
                var evt = document.createEvent('HTMLEvents');
                evt.initEvent('change', false, true);
                elemList[i].dispatchEvent(evt);
                return true;
            }}
        //}}
    }}
}}
return false;
";

        /// <summary>
        /// Finds the matching input as CHK_SSO_ELEMENT_VALUE does and submits its form by applying
        /// a fresh form element's submit method to it. This reaches
        /// HTMLFormElement.prototype.submit even when a control named 'submit' shadows form.submit.
        /// Submitting this way runs neither the form's submit event handlers nor constraint
        /// validation. The matched input must belong to a form. Returns true after submitting and
        /// false when nothing matches.
        /// </summary>
        public static string SUBMIT_SSO = @"
var elemList = document.getElementsByTagName('input');
var elemCount = document.getElementsByTagName('input').length;
if (elemList && elemCount > 0)
{{
    for (var i=0; i < elemList.length; i++)
    {{
        if (elemList[i].type == 'hidden')
        {{
            continue;
        }}
        //var attr = elemList[i].getAttribute('aria-hidden');
        //if (attr == 'true')
        //{{
        //    continue;
        //}}
        //if (elemList[i].hasAttribute('{0}'))
        //{{
            if (elemList[i].getAttribute('{0}') == '{1}')
            {{
                var form = elemList[i].form;
                document.createElement('form').submit.apply(form);
                return true;
            }}
        //}}
    }}
}}
return false;
";

        /// <summary>
        /// {0} is a tag name, {1} an attribute name and {2} the value to match, and hidden or
        /// aria-hidden elements are skipped. At the first remaining element, if Ext passes its
        /// touch check, it taps the Ext element with id {2} and returns true without matching; a
        /// missing Ext throws into the empty catch. For 'src' it compares the last 50 characters,
        /// so an 80-character URL goes through substring(30). For 'innertext' it strips line
        /// breaks, spaces and non-breaking spaces, then compares the first 50 characters. Any other
        /// name uses getAttribute. A match gets bubbling mousedown, mouseup and click events and
        /// returns true.
        /// </summary>
        public static string ClICK_SSO = @"
var elemList = document.getElementsByTagName('{0}');
var elemCount = document.getElementsByTagName('{0}').length;
if (elemList && elemCount > 0)
{{
    for (var i=0; i < elemList.length; i++)
    {{
        if (elemList[i].type == 'hidden')
        {{
            continue;
        }}
        var attr = elemList[i].getAttribute('aria-hidden');
        if (attr == 'true')
        {{
            continue;
        }}
        var elemAttrName = '{1}'
        var targetVal = '{2}';
        var check = false;
        try
        {{
            if (Ext.versions.touch != '' && Ext.versions.touch != 'undefined')
            {{
                Ext.get('{2}').fireAction('tap');
                return true;
            }}
        }}
        catch (e)
        {{
        }}
        if (elemAttrName.toLowerCase() == 'src')
        {{
            var tempVal = elemList[i].src;
            if(tempVal.length > 50)
            {{
                var st = tempVal.length - 50;
                tempVal = tempVal.substring(st);
            }}
            if (tempVal == targetVal)
            {{
                check = true;
            }}
        }}
        else if (elemAttrName.toLowerCase() == 'innertext')
        {{
            var tempVal = elemList[i].innerText.replace(/\r\n|\r|\n|\u0020|\u00A0/g, '');
            if(tempVal.length > 50)
            {{
                tempVal = tempVal.substring(0, 50);
            }}
            if (tempVal == targetVal)
            {{
                check = true;
            }}
        }}
        else
        {{
            //if (elemList[i].hasAttribute(elemAttrName))
            //{{
                if (elemList[i].getAttribute(elemAttrName) == targetVal)
                {{
                    check = true;
                }}
            //}}
        }}
        if (check)
        {{
            //if (elemList[i].click != null)
            //{{
            //     alert('click');
            //     elemList[i].click();
            //     return true;
            //}}
            //else
            //{{
                let options = {{ ""bubbles"": true, ""cancelable"": true }};
                elemList[i].dispatchEvent(new MouseEvent(""mousedown"", options));
                elemList[i].dispatchEvent(new MouseEvent(""mouseup"", options));
                elemList[i].dispatchEvent(new MouseEvent(""click"", options));
                return true;
            //}}
        }}
    }}
}}
return false;
";
        #endregion
    }
}
