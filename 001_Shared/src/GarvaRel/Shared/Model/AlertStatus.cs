/*
 * String-backed set of alert status values. Each static instance registers its code in members
 * when it is built, and Parse maps stored or server text back to that shared instance, so statuses
 * compare by reference.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    /// Alert status
    /// </summary>
	public class AlertStatus
	{
		public string Value { get; private set; }

		/// <summary>
		/// Private so only the statics below exist; registering here is what lets Parse find them.
		/// </summary>
		AlertStatus(string value)
		{
			Value = value;
			members.Add(value, this);
		}

	    /// <summary>
	    /// Upper-cases first: "ack" becomes "ACK" and returns Acknowledged, while "foo" logs a
	    /// warning and returns Other.
	    /// </summary>
	    public static AlertStatus Parse(string value)
	    {
	        value = value.ToUpperInvariant();
	        if (!members.ContainsKey(value))
	        {
	            Logger.Warn(string.Format("Failed to parse alert status [{0}]", value));
	            return Other;
            }
	        
            return members[value];
	    }

        public override string ToString() { return Value; }

	    /// <summary>
	    /// Must stay declared before the instances, because static initializers run in text order
	    /// and each constructor adds to this dictionary.
	    /// </summary>
	    public static readonly Dictionary<string, AlertStatus> members = new Dictionary<string, AlertStatus>();
		public static readonly AlertStatus Sent			= new AlertStatus("SENT");
        public static readonly AlertStatus Ipc			= new AlertStatus("IPC"); // Sent via In-Person communications
        public static readonly AlertStatus Recieved     = new AlertStatus("RECV"); // meaning the alert is recieved regardless of ack and resp
        
		public static readonly AlertStatus Acknowledged = new AlertStatus("ACK"); //ACK
        public static readonly AlertStatus Response     = new AlertStatus("RESPONSE"); //RESP
        public static readonly AlertStatus Error2       =  new AlertStatus("ERROR"); //ERROR
        public static readonly AlertStatus Error        =  new AlertStatus("ERR"); //ERROR
        public static readonly AlertStatus Busy         =  new AlertStatus("BUSY");
        public static readonly AlertStatus Archived     =  new AlertStatus("ARCHIVED");
        public static readonly AlertStatus Done         = new AlertStatus("DON");
        public static readonly AlertStatus Other        = new AlertStatus("");
	}
}
