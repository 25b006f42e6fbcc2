/*
 * Routed event arguments that carry a search keyword and a list of section names. Both start empty
 * rather than null, though the setters accept any value, including null.
 */
using System.Collections.Generic;
using System.Windows;

namespace SecureBrowserUserControl
{
    public class SearchEventArgs : RoutedEventArgs
    {
        private string m_keyword = "";
        public string Keyword { get { return m_keyword; } set { m_keyword = value; } }

        private List<string> m_sections = new List<string>();
        public List<string> Sections { get { return m_sections; } set { m_sections = value; } }

        public SearchEventArgs()
        {
        }
        public SearchEventArgs(RoutedEvent routedEvent) :
            base(routedEvent)
        {
        }
    }
}
