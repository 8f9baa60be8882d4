// Stand-in for the WebKit.NET DOM classes: elements keep their attributes and can be found by id;
// scripts are not run, but each call is recorded with the value of the cs-js-buffer element.
using System.Collections.Generic;

namespace WebKit.DOM
{
    public class Node
    {
        internal readonly List<Node> Children = new List<Node>();

        public Node AppendChild(Node child)
        {
            Children.Add(child);
            return child;
        }
    }

    public class Element : Node
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public Element(string tagName)
        {
            TagName = tagName;
        }

        public string TagName { get; private set; }

        public void SetAttribute(string name, string value)
        {
            attributes[name] = value;
        }

        public string GetAttribute(string name)
        {
            string value;
            return attributes.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// A page function C# asked for, with the cs-js-buffer value at that moment.
    /// </summary>
    public class ScriptCall
    {
        public string Method;
        public string Buffer;
    }

    public class Document : Node
    {
        private readonly Element body = new Element("body");

        public Document()
        {
            AppendChild(body);
        }

        public List<ScriptCall> ScriptCalls { get; } = new List<ScriptCall>();

        public List<Node> GetElementsByTagName(string tagName)
        {
            var found = new List<Node>();
            Collect(this, e => e.TagName == tagName, found);
            return found;
        }

        public Element GetElementById(string id)
        {
            var found = new List<Node>();
            Collect(this, e => e.GetAttribute("id") == id, found);
            return found.Count > 0 ? (Element)found[0] : null;
        }

        public Element CreateElement(string tagName)
        {
            return new Element(tagName);
        }

        /// <summary>
        /// This always returns null and ignores args, while WebKit.NET passes the arguments to the
        /// page function and returns what it gives back; here only the call and the buffer value
        /// are recorded.
        /// </summary>
        public object InvokeScriptMethod(string method, object[] args)
        {
            Element buffer = GetElementById("cs-js-buffer");
            ScriptCalls.Add(new ScriptCall { Method = method, Buffer = buffer == null ? null : buffer.GetAttribute("value") });
            return null;
        }

        private static void Collect(Node node, System.Predicate<Element> match, List<Node> found)
        {
            foreach (Node child in node.Children)
            {
                var element = child as Element;
                if (element != null && match(element))
                {
                    found.Add(element);
                }
                Collect(child, match, found);
            }
        }
    }
}
