// Stand-in for the location engine's tag configuration schemas: reads and updates of each tag's filter and QoS.
using System;
using System.Collections.Generic;

namespace Ubisense.ULocationEngine
{
    public class Tag
    {
        public readonly uint Id;

        public Tag(uint id)
        {
            Id = id;
        }
    }

    public class QoS
    {
        public readonly byte lower_;
        public readonly byte upper_;
        public readonly float threshold_;

        public QoS(byte lower, byte upper, float threshold)
        {
            lower_ = lower;
            upper_ = upper;
            threshold_ = threshold;
        }
    }

    /// <summary>A schema is of no use until connected, at construction or by ConnectAsClient.</summary>
    public abstract class ClientSchema
    {
        protected bool connected;

        protected ClientSchema(bool connect)
        {
            connected = connect;
        }

        public void ConnectAsClient()
        {
            connected = true;
        }

        protected void CheckConnected()
        {
            if (!connected)
                throw new InvalidOperationException("schema not connected");
        }
    }

    public static class TagConfiguration
    {
        public class Schema : ClientSchema
        {
            public Schema(bool connect) : base(connect)
            {
            }

            public ReadTransaction ReadTransaction()
            {
                CheckConnected();
                return new ReadTransaction();
            }
        }

        /// <summary>A snapshot of the tag configuration taken when the transaction opens.</summary>
        public class ReadTransaction : IDisposable
        {
            internal List<TagHasParameters.RowType> Rows = new List<TagHasParameters.RowType>(Ubisense.LocationServer.TagParameters.Values);

            public void Dispose()
            {
                Rows = null;
            }
        }

        public static class TagHasParameters
        {
            public class RowType
            {
                public readonly Tag tag_;
                public readonly QoS qos_;
                public readonly string filter_;

                internal RowType(Tag tag, QoS qos, string filter)
                {
                    tag_ = tag;
                    qos_ = qos;
                    filter_ = filter;
                }
            }

            public static IEnumerable<RowType> tag_(ReadTransaction transaction)
            {
                if (transaction.Rows == null)
                    throw new ObjectDisposedException("ReadTransaction");
                return transaction.Rows;
            }
        }
    }

    public static class TagConfigurationUpdate
    {
        public class Schema : ClientSchema
        {
            public Schema(bool connect) : base(connect)
            {
            }

            /// <summary>Sets the tag's filter and QoS; an unknown tag adds a message to errors and returns false.</summary>
            public bool insert_tag_parameters(Tag tag, string filter, QoS qos, ref List<string> errors)
            {
                CheckConnected();
                if (!Ubisense.LocationServer.TagParameters.ContainsKey(tag.Id))
                {
                    if (errors == null)
                        errors = new List<string>();
                    errors.Add("unknown tag " + tag.Id);
                    return false;
                }
                Ubisense.LocationServer.TagParameters[tag.Id] = new TagConfiguration.TagHasParameters.RowType(tag, qos, filter);
                return true;
            }
        }
    }
}
