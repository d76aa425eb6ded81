using System;

namespace NorleRio
{
    public static class myEncoder
    {
        /// <summary>
        /// The settings may keep the database password hidden (myExtraSettings/Cypher/CypherData). Its
        /// decoding is not part of this build: a configuration that relies on it fails here, through
        /// SqlConn.dbConnect's own error path. Give the password in the MainConn connection string instead.
        /// </summary>
        public static string Decrypt(string data)
        {
            throw new NotSupportedException("myEncoder.Decrypt: hidden passwords are not decoded in this build; put the password in the connection string");
        }
    }
}
