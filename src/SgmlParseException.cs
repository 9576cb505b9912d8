/*
 * Reports an SGML parse error and can carry the text of the entity being read. The constructor
 * that takes an Entity stores its context when one is given. The serialization constructor and
 * GetObjectData keep that text under the same "entityContext" key, so it survives serialization.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// Represents an exception that occurs while parsing a serialized SGML message
    /// </summary>
    [Serializable]
    public class SgmlParseException : System.Exception
    {
        /// <summary>
        /// Holds the Entity.Context() text; it stays null when no entity was passed.
        /// </summary>
        private string m_entityContext;
        public SgmlParseException()
            : base()
        { }

        public SgmlParseException(string message)
            : base(message)
        { }

        public SgmlParseException(string message, Entity e)
            : base(message)
        {
            if (e != null)
            {
                m_entityContext = e.Context();
            }
        }

        public SgmlParseException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SgmlParseException(SerializationInfo streamInfo, StreamingContext streamCtx)
            : base(streamInfo, streamCtx)
        {
            if (streamInfo != null)
            {
                // The key must match the one written in GetObjectData, or the context comes back
                // as missing.
                m_entityContext = streamInfo.GetString("entityContext");
            }
        }

        public String EntityContext
        {
            get
            {
                return m_entityContext;
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // The context may be null, and it is written before the base exception data.
            info.AddValue("entityContext", this.m_entityContext);
            base.GetObjectData(info, context);
        }
    }
}
