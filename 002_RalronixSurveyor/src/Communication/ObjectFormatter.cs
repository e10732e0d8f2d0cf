using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ralronix.Common.Communication
{
    /// <summary>
    /// Turns objects into bytes for a stream socket and back. Each object is written as
    /// its length followed by its binary serialization; one formatter reads one stream and
    /// keeps the bytes of an object that has not fully arrived until the next call.
    /// </summary>
    public class ObjectFormatter
    {
        private BinaryFormatter _formatter = new BinaryFormatter();
        private byte[] _pending = new byte[ 0 ];

        public byte[] Serialize( object obj )
        {
            MemoryStream stream = new MemoryStream();
            stream.Write( new byte[ 4 ], 0, 4 );
            _formatter.Serialize( stream, obj );
            byte[] bytes = stream.ToArray();
            BitConverter.GetBytes( bytes.Length - 4 ).CopyTo( bytes, 0 );
            return bytes;
        }

        /// <summary>
        /// Returns the objects completed by the received bytes
        /// </summary>
        public object[] Deserialize( byte[] received )
        {
            byte[] data = new byte[ _pending.Length + received.Length ];
            _pending.CopyTo( data, 0 );
            received.CopyTo( data, _pending.Length );

            List<object> objects = new List<object>();
            int offset = 0;
            while ( data.Length - offset >= 4 )
            {
                int length = BitConverter.ToInt32( data, offset );
                if ( data.Length - offset - 4 < length )
                    break;
                objects.Add( _formatter.Deserialize( new MemoryStream( data, offset + 4, length ) ) );
                offset += 4 + length;
            }
            _pending = new byte[ data.Length - offset ];
            Array.Copy( data, offset, _pending, 0, _pending.Length );
            return objects.ToArray();
        }
    }
}
