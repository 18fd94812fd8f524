/*
 * Basic error with a kind and a message. Errors are compared by both and rendered as XML through
 * CreateMessage, which subclasses override along with MergeError.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Errors
{
    [ComVisible(false)]
    public class Error : IError
    {
        private readonly string kind;
        protected string message; 

        public string Id { get; set; }

        public string Kind
        {
            get { return kind; }
        }
      
        public string Message
        {
            get { return message; }            
        }

        /// <summary>
        /// Rebuilt on every read; it may be null when building fails.
        /// </summary>
        public string FullMessage
        {
           get { return CreateMessage();}
        }

        public Error(string id, string kind, string message)
        {
            Id = id;
            this.kind = kind;
            this.message = message;
        }

        public Error(string id, string kind, Exception exception) : this(id, kind) 
        {
            message = FormatException(exception);
        }

        public Error(string id, string kind)
            : this(id, kind, "")
        {

        }

        /// <summary>
        /// Reads the message from a Description element; any other name leaves it null. Id is not
        /// set here.
        /// </summary>
        public Error(XmlNode element, string kind)
        {
            this.kind = kind;

            if (element.Name == "Description")
            {
                message = element.InnerText;
            }
        }

        /// <summary>
        /// Two errors match only when both kind and message are equal by ordinary string
        /// comparison, so different messages of one kind stay separate entries in a job.
        /// </summary>
        public virtual bool IsSameKind(IError error)
        {
            if (error.Kind == Kind && error.Message == Message)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// No-op here; AddressError overrides it to combine address lists.
        /// </summary>
        public virtual void MergeError(IError error)
        {

        }

        /// <summary>
        /// Joins the messages of the exception and each inner exception with single spaces,
        /// outermost first; a null exception gives null. Example: "A" wrapping "B" gives "A B".
        /// </summary>
        public static string FormatException(Exception exception)
        {
            string s = null;
            var e = exception;
            bool b = true;

            while (e != null)
            {
                if (!b)
                {
                    s += " ";
                }
                else
                {
                    b = false;
                }

                s += e.Message;
                e = e.InnerException;
            }

            return s;
        }

        protected virtual string CreateMessage()
        {
            try
            {
                var doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Description"));
                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    // InnerText escapes markup characters, so the message is stored as text and
                    // the XmlNode constructor reads it back unchanged.
                    root.InnerText = message;
                }
                return doc.InnerXml;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
