/*
 * Delegate for handlers given posting switches, a POP3 message and agent id.
 */
using System.Web;


using CalsaVia;
using CalsaVia.Interfaces;

namespace solsania.components.EmailSubsystem
{
    public delegate bool EmailProcess(bool EnableNewPostings, bool EnableNotePostings, Pop3Message message, int agentid);
}
