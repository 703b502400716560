using System.Collections.Generic;
using System.Linq;
using EmberLib.Glow;

namespace EmberPlus.Core
{
    /// <summary>
    /// One node or parameter of the device's Ember+ tree as the consumer knows it. Visiting a Glow
    /// container merges it into the tree: elements are found by number (qualified nodes by path),
    /// made on first sight in the order they arrive, and fields the container leaves out keep
    /// their values.
    /// </summary>
    public class Element : IGlowVisitor<object, bool>
    {
        private readonly List<Element> _children = new List<Element>();

        private Element(int number)
        {
            Number = number;
        }

        public static Element CreateRoot()
        {
            return new Element(0);
        }

        public int Number { get; private set; }

        public string Description { get; private set; }

        public IEnumerable<Element> Children
        {
            get { return _children; }
        }

        private Element Child(int number)
        {
            var child = _children.FirstOrDefault(element => element.Number == number);
            if (child == null)
            {
                child = new Element(number);
                _children.Add(child);
            }
            return child;
        }

        private void Update(string description)
        {
            if (description != null) Description = description;
        }

        public bool Visit(GlowRootElementCollection glow, object state)
        {
            foreach (var element in glow.Elements)
            {
                element.Accept(this, state);
            }
            return true;
        }

        public bool Visit(GlowElementCollection glow, object state)
        {
            foreach (var element in glow.Elements)
            {
                element.Accept(this, state);
            }
            return true;
        }

        public bool Visit(GlowQualifiedNode glow, object state)
        {
            var element = this;
            foreach (var number in glow.Path)
            {
                element = element.Child(number);
            }
            element.Update(glow.Description);
            if (glow.Children != null)
            {
                glow.Children.Accept(element, state);
            }
            return true;
        }

        public bool Visit(GlowParameter glow, object state)
        {
            Child(glow.Number).Update(glow.Description);
            return true;
        }

        /// <summary>
        /// Commands carry no data.
        /// </summary>
        public bool Visit(GlowCommand glow, object state)
        {
            return false;
        }
    }
}
