// Stand-in for EmberLib.Glow, the Ember+ Glow object model of Lawo's EmberLib.net: the root and
// element collections, qualified nodes, parameters and commands, with their BER encoding after
// the Glow DTD (application tags implicit, context tags explicit) and a visitor to walk them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BerLib;

namespace EmberLib.Glow
{
    public interface IGlowVisitor<TState, TResult>
    {
        TResult Visit(GlowRootElementCollection glow, TState state);
        TResult Visit(GlowElementCollection glow, TState state);
        TResult Visit(GlowQualifiedNode glow, TState state);
        TResult Visit(GlowParameter glow, TState state);
        TResult Visit(GlowCommand glow, TState state);
    }

    public static class GlowTags
    {
        public static class Parameter
        {
            public static readonly BerTag Children = new BerTag(BerClass.ContextSpecific, 2);
        }
    }

    public static class GlowCommandType
    {
        public const int GetDirectory = 32;
    }

    public abstract class GlowContainer
    {
        // Application tags of the Glow DTD.
        internal const int RootTag = 0, ParameterTag = 1, CommandTag = 2, ElementCollectionTag = 4, QualifiedNodeTag = 10, RootElementCollectionTag = 11;

        public abstract TResult Accept<TState, TResult>(IGlowVisitor<TState, TResult> visitor, TState state);

        /// <summary>
        /// The BER bytes of this container.
        /// </summary>
        public abstract byte[] Encode();

        /// <summary>
        /// Reads one Glow root (an Ember+ message payload). Elements of kinds this library does not
        /// know are skipped; a malformed encoding throws InvalidDataException.
        /// </summary>
        public static GlowContainer Decode(byte[] data)
        {
            var root = BerEncoding.Decode(data).FirstOrDefault();
            if (root == null || !root.Tag.Is(BerClass.Application, RootTag) || root.Children.Count != 1
                || !root.Children[0].Tag.Is(BerClass.Application, RootElementCollectionTag))
            {
                throw new InvalidDataException("Not a Glow root element collection");
            }
            var collection = GlowRootElementCollection.CreateRoot();
            foreach (var element in Items(root.Children[0]))
            {
                collection.Insert(element);
            }
            return collection;
        }

        internal static IEnumerable<GlowContainer> Items(BerNode sequence)
        {
            return sequence.Children
                .Where(item => item.Tag.Is(BerClass.ContextSpecific, 0) && item.Children.Count == 1)
                .Select(item => DecodeElement(item.Children[0]))
                .Where(element => element != null);
        }

        private static GlowContainer DecodeElement(BerNode node)
        {
            if (node.Tag.Class != BerClass.Application) return null;
            switch (node.Tag.Number)
            {
                case ParameterTag:
                    var parameter = new GlowParameter((int)BerEncoding.ToInteger(Field(node, 0).Value));
                    ReadContents(node, out parameter.identifier, out parameter.description);
                    return parameter;
                case CommandTag:
                    return new GlowCommand((int)BerEncoding.ToInteger(Field(node, 0).Value));
                case QualifiedNodeTag:
                    var qualifiedNode = new GlowQualifiedNode(BerEncoding.ToRelativeOid(Field(node, 0).Value));
                    ReadContents(node, out qualifiedNode.identifier, out qualifiedNode.description);
                    var children = Field(node, 2);
                    if (children != null)
                    {
                        qualifiedNode.Children = new GlowElementCollection(new BerTag(BerClass.ContextSpecific, 2));
                        foreach (var element in Items(children))
                        {
                            qualifiedNode.Children.Insert(element);
                        }
                    }
                    return qualifiedNode;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The value inside the explicit context tag [number] of a sequence, or null.
        /// </summary>
        private static BerNode Field(BerNode node, int number)
        {
            var field = node.Children.FirstOrDefault(child => child.Tag.Is(BerClass.ContextSpecific, number));
            if (field == null) return null;
            if (field.Children.Count != 1) throw new InvalidDataException("Glow field without a value");
            return field.Children[0];
        }

        /// <summary>
        /// Identifier [0] and description [1] of a contents SET [1]; null when absent.
        /// </summary>
        private static void ReadContents(BerNode node, out string identifier, out string description)
        {
            var contents = Field(node, 1);
            identifier = contents == null ? null : StringField(contents, 0);
            description = contents == null ? null : StringField(contents, 1);
        }

        private static string StringField(BerNode set, int number)
        {
            var value = Field(set, number);
            return value == null ? null : BerEncoding.ToUtf8String(value.Value);
        }

        internal static byte[] Contents(string identifier, string description)
        {
            var fields = new List<byte[]>();
            if (identifier != null) fields.Add(BerEncoding.Context(0, BerEncoding.Utf8String(identifier)));
            if (description != null) fields.Add(BerEncoding.Context(1, BerEncoding.Utf8String(description)));
            return BerEncoding.Context(1, BerEncoding.Constructed(new BerTag(BerClass.Universal, BerEncoding.UniversalSet), fields.ToArray()));
        }

        internal static byte[] Sequence(BerTag tag, int applicationTag, IEnumerable<GlowContainer> items)
        {
            return BerEncoding.Constructed(tag, BerEncoding.Constructed(new BerTag(BerClass.Application, applicationTag),
                items.Select(item => BerEncoding.Context(0, item.Encode())).ToArray()));
        }
    }

    public class GlowRootElementCollection : GlowContainer
    {
        private readonly List<GlowContainer> _elements = new List<GlowContainer>();

        private GlowRootElementCollection()
        {
        }

        public static GlowRootElementCollection CreateRoot()
        {
            return new GlowRootElementCollection();
        }

        public IEnumerable<GlowContainer> Elements
        {
            get { return _elements; }
        }

        public void Insert(GlowContainer element)
        {
            _elements.Add(element);
        }

        public override TResult Accept<TState, TResult>(IGlowVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        public override byte[] Encode()
        {
            return Sequence(new BerTag(BerClass.Application, RootTag), RootElementCollectionTag, _elements);
        }
    }

    public class GlowElementCollection : GlowContainer
    {
        private readonly List<GlowContainer> _elements = new List<GlowContainer>();

        /// <param name="tag">The context tag under which the collection sits in its parent.</param>
        public GlowElementCollection(BerTag tag)
        {
            Tag = tag;
        }

        public BerTag Tag { get; private set; }

        public IEnumerable<GlowContainer> Elements
        {
            get { return _elements; }
        }

        public void Insert(GlowContainer element)
        {
            _elements.Add(element);
        }

        public override TResult Accept<TState, TResult>(IGlowVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        public override byte[] Encode()
        {
            return Sequence(Tag, ElementCollectionTag, _elements);
        }
    }

    public class GlowQualifiedNode : GlowContainer
    {
        internal string identifier, description;

        public GlowQualifiedNode(int[] path)
        {
            Path = path;
        }

        public int[] Path { get; private set; }

        public string Identifier { get { return identifier; } set { identifier = value; } }

        public string Description { get { return description; } set { description = value; } }

        public GlowElementCollection Children { get; set; }

        public override TResult Accept<TState, TResult>(IGlowVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        public override byte[] Encode()
        {
            var fields = new List<byte[]> { BerEncoding.Context(0, BerEncoding.RelativeOid(Path)) };
            if (identifier != null || description != null) fields.Add(Contents(identifier, description));
            if (Children != null) fields.Add(Children.Encode());
            return BerEncoding.Constructed(new BerTag(BerClass.Application, QualifiedNodeTag), fields.ToArray());
        }
    }

    public class GlowParameter : GlowContainer
    {
        internal string identifier, description;

        public GlowParameter(int number)
        {
            Number = number;
        }

        public int Number { get; private set; }

        public string Identifier { get { return identifier; } set { identifier = value; } }

        public string Description { get { return description; } set { description = value; } }

        public override TResult Accept<TState, TResult>(IGlowVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Only identifier and description are written into the contents here. In Ember+ a Glow
        /// parameter's contents also carry value, type, access and more; this stub neither writes
        /// nor reads those, so values ride in Description.
        /// </summary>
        public override byte[] Encode()
        {
            var fields = new List<byte[]> { BerEncoding.Context(0, BerEncoding.Integer(Number)) };
            if (identifier != null || description != null) fields.Add(Contents(identifier, description));
            return BerEncoding.Constructed(new BerTag(BerClass.Application, ParameterTag), fields.ToArray());
        }
    }

    public class GlowCommand : GlowContainer
    {
        public GlowCommand(int number)
        {
            Number = number;
        }

        /// <summary>
        /// The command type, e.g. GlowCommandType.GetDirectory.
        /// </summary>
        public int Number { get; private set; }

        public override TResult Accept<TState, TResult>(IGlowVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        public override byte[] Encode()
        {
            return BerEncoding.Constructed(new BerTag(BerClass.Application, CommandTag), BerEncoding.Context(0, BerEncoding.Integer(Number)));
        }
    }
}
