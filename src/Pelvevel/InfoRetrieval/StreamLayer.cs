/*
 * Builds the text of a streaming expression as a tree of layers and hands the finished tree to an
 * executor. Each layer has one function type, its own parameter strings and child layers.
 * BuildStream and AddStream fill these and return the same layer, so calls can be chained.
 * ToExpression renders each child through its own ToExpression before this layer's parameters.
 * ExecuteStream passes the whole layer to the function given at construction, which sends it and
 * produces the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelvevel.InfoRetrieval
{
    public class StreamLayer : IStreamLayer
    {
        private readonly StreamDecoratorTypes type;
        /// <summary>
        /// Rendered parameter texts, one per BuildStream call (a search adds its core name plus one
        /// per query entry), kept in call order.
        /// </summary>
        private readonly List<string> parameters = new List<string>();
        private readonly List<IStreamLayer> streams = new List<IStreamLayer>();
        /// <summary>
        /// Supplied by the caller; ExecuteStream adds nothing and returns whatever this gives back.
        /// </summary>
        private readonly Func<IStreamLayer, CVStream> executor;

        /// <summary>
        /// The executor sends the finished expression to the index server.
        /// </summary>
        public StreamLayer(StreamDecoratorTypes type, Func<IStreamLayer, CVStream> executor)
        {
            this.type = type;
            this.executor = executor;
        }

        public CVStream ExecuteStream()
        {
            return executor(this);
        }

        /// <summary>
        /// A search stream takes its core name and a dictionary of query parameters; decorators take
        /// one value each (the name says which), a list or dictionary value becoming "a,b" or "a asc,b desc".
        /// </summary>
        public IStreamLayer BuildStream(string name, object value)
        {
            if (type == StreamDecoratorTypes.SEARCH)
            {
                parameters.Add(name);
                // The value must be a Dictionary<string, string> or the cast throws. Quotes inside
                // values get a backslash, e.g. BuildStream("core1", {q: "*:*"}) adds core1 and
                // q="*:*", so the layer renders search(core1, q="*:*").
                parameters.AddRange(((Dictionary<string, string>)value).Select(p => String.Format("{0}=\"{1}\"", p.Key, p.Value.Replace("\"", "\\\""))));
                return this;
            }
            string text;
            if (value is IDictionary<string, int> sort)
            {
                // A sort value of 0 means ascending and any other number descending, e.g. {id: 0,
                // time: 1} gives "id asc,time desc".
                text = String.Join(",", sort.Select(s => s.Key + (s.Value == 0 ? " asc" : " desc")));
            }
            else if (value is IEnumerable list && !(value is string))
            {
                // Strings are left out here because they are IEnumerable of chars, which would
                // turn "id" into "i,d".
                text = String.Join(",", list.Cast<object>());
            }
            else
            {
                text = Convert.ToString(value);
            }
            // A field list adds the bare text, e.g. select(..., id,name), while other types add
            // keyword="text", e.g. by="id asc" for a sort.
            parameters.Add(type == StreamDecoratorTypes.FIELD_LIST ? text : String.Format("{0}=\"{1}\"", Keyword(name), text));
            return this;
        }

        public IStreamLayer AddStream(IStreamLayer stream)
        {
            streams.Add(stream);
            return this;
        }

        public string ToExpression()
        {
            // Child streams come first and parameters after, e.g. sort(search(core1, q="x"),
            // by="id asc").
            return String.Format("{0}({1})", Function(), String.Join(", ", streams.Select(s => s.ToExpression()).Concat(parameters)));
        }

        private string Function()
        {
            switch (type)
            {
                case StreamDecoratorTypes.FIELD_LIST:
                    return "select";
                case StreamDecoratorTypes.SORT:
                    return "sort";
                case StreamDecoratorTypes.MERGE_STREAM:
                    return "merge";
                case StreamDecoratorTypes.DIFF:
                    return "diff";
                default:
                    // Covers SEARCH and any value outside the enum.
                    return "search";
            }
        }

        private string Keyword(string name)
        {
            switch (type)
            {
                case StreamDecoratorTypes.MERGE_STREAM:
                    return "on";
                case StreamDecoratorTypes.DIFF:
                    // Only the name "COMPARE" gives compareOn; for other types the name is not
                    // used at all.
                    return name == "COMPARE" ? "compareOn" : "on";
                default:
                    return "by";
            }
        }
    }
}
