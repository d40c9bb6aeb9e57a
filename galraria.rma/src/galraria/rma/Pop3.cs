using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using solsania.components;
using solsania.components.EmailSubsystem;

namespace galraria.rma
{
	/// <summary>
	/// Reads the inbound support mailbox over POP3 for the e-mail subsystem thread.
	/// A message whose subject holds "TT#nnn" becomes a note on that ticket, any other
	/// message becomes a new ticket.
	/// </summary>
	public class Pop3
	{
		/// <summary>
		/// Fetches every message from the mailbox named by pop3server, pop3port, pop3username and
		/// pop3password, hands each to the EmailProcess and deletes the ones it has dealt with.
		/// Nothing is read while pop3server is empty.
		/// </summary>
		public static void GetMessages()
		{
			string server = Utils.sParameter("pop3server");
			if(server == "")
			{
				Utils.DebugTrace(Utils.Severity.Error, "Email Subsystem", "Pop3.GetMessages - no pop3server set");
				return;
			}

			int agentId = Utils.iParameter("AgentId", 100);
			bool newPostings = Utils.bParameter("EnableNewPostings", true);
			bool notePostings = Utils.bParameter("EnableNotePostings", true);
			EmailProcess process = new EmailProcess(PostEmail);

			using(TcpClient client = new TcpClient(server, Utils.iParameter("pop3port", 110)))
			{
				// A server that stops answering must not hold the e-mail thread for ever.
				client.ReceiveTimeout = 60000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);

				Response(reader);
				Command(stream, reader, "USER " + Utils.sParameter("pop3username"));
				Command(stream, reader, "PASS " + Utils.sParameter("pop3password"));

				// LIST answers one "number bytes" line per message, ended by a "." line
				ArrayList messages = new ArrayList();
				string line;
				Command(stream, reader, "LIST");
				while((line = reader.ReadLine()) != ".")
				{
					string[] fields = line.Split(' ');
					Pop3Message msg = new Pop3Message();
					msg.number = Convert.ToInt64(fields[0]);
					msg.bytes = Convert.ToInt64(fields[1]);
					messages.Add(msg);
				}
				Utils.DebugTrace(Utils.Severity.Trace, "Email Subsystem", "Pop3.GetMessages - " + messages.Count + " message(s) on " + server);

				foreach(Pop3Message msg in messages)
				{
					try
					{
						Command(stream, reader, "RETR " + msg.number);
						StringBuilder text = new StringBuilder();
						while((line = reader.ReadLine()) != ".")
						{
							// The server doubles a leading dot
							if(line.StartsWith(".")) line = line.Substring(1);
							text.Append(line + "\r\n");
						}
						msg.message = text.ToString();
						msg.retrieved = true;

						if(process(newPostings, notePostings, msg, agentId))
						{
							Command(stream, reader, "DELE " + msg.number);
						}
					}
					catch(Exception e)
					{
						// The message stays in the mailbox and is tried again on the next run.
						Utils.DebugTrace(Utils.Severity.Critical, "Email Subsystem", "Pop3.GetMessages message " + msg.number + " Error " + e.Message);
					}
				}

				// The server removes the deleted messages only on QUIT.
				Command(stream, reader, "QUIT");
			}
		}

		/// <summary>
		/// The EmailProcess for the mailbox. A subject holding "TT#nnn" adds a note to that ticket,
		/// any other message raises a new ticket of DefaultTicketClass / DefaultTicketType; the
		/// sender gets the EMAILTTOK reply, or EMAILTTFAIL when the posting is disabled or fails.
		/// </summary>
		/// <returns>false only when the database cannot be opened, so the message is kept</returns>
		static bool PostEmail(bool EnableNewPostings, bool EnableNotePostings, Pop3Message message, int agentid)
		{
			string from = message.From();
			string subject = message.Subject().Trim();
			string text = (message.HasAttachment ? message.AttachmentMessage() : message.PlainMessage()).Trim();
			if(text == "")
			{
				// No text/plain part: take the body after the headers
				int body = message.message.IndexOf("\r\n\r\n");
				if(body >= 0) text = message.message.Substring(body + 4).Trim();
			}

			Match ticket = new Regex("TT#\\s*(\\d{1,9})", RegexOptions.IgnoreCase).Match(subject);
			int ticketId = 0;
			using(TicketDatabase td = new TicketDatabase())
			{
				if(!td.OpenDatabase())
				{
					Utils.DebugTrace(Utils.Severity.Critical, "Email Subsystem", "Pop3 - database not available, message from " + from + " kept");
					return false;
				}
				if(ticket.Success)
				{
					if(EnableNotePostings && td.AddJobEmailNote(agentid, Convert.ToInt32(ticket.Groups[1].Value), from, subject, text) != 0)
					{
						ticketId = Convert.ToInt32(ticket.Groups[1].Value);
					}
				}
				else if(EnableNewPostings)
				{
					ticketId = td.InsertNewEmailTicket(agentid, from, subject, text,
						Utils.sParameter("DefaultTicketClass", "REQUEST"), Utils.sParameter("DefaultTicketType", "REQUEST"));
				}
				td.CloseDatabase();
			}

			if(ticketId != 0)
			{
				StandardEmailLoader.SendEmailTTSuccess(agentid, ticketId.ToString(), from, subject, text);
			}
			else
			{
				StandardEmailLoader.SendEmailTTFail(agentid, from, subject, text);
			}
			return true;
		}

		/// <summary>Sends one POP3 command and reads its "+OK" answer</summary>
		static void Command(NetworkStream stream, StreamReader reader, string command)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
			Response(reader);
		}

		/// <summary>Reads one answer line; anything but "+OK" is an error</summary>
		static void Response(StreamReader reader)
		{
			string line = reader.ReadLine();
			if(line == null || !line.StartsWith("+OK"))
			{
				throw new Exception("POP3 server answered " + line);
			}
		}
	}
}
