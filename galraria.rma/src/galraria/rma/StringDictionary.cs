/*
 * Holds shared string codes: login markers, notification units (percent or days), ticket states,
 * and the short code for each of the four ticket types.
 */
namespace galraria.rma
{
    public class StringDictionary
    {
        public const string NoLogin = "NOLOGIN";
        public const string SysAdm = "SYSADM";

        public const string NotifyUnitPercent = "PERCENT";
        public const string NotifyUnitDays = "DAYS"; 

        public const string TicketOpen = "OPEN";
        public const string TicketClosed = "CLOSED";

        // Ticket types
        public const string StandardTicket = "TT";
        public const string RmaTicket = "RMA";
        public const string FeatureTicket = "FR";
        public const string SalesLeadTicket = "SL";
    }
}
