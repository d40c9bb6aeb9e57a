namespace CalsaVia.Interfaces
{
	/// <summary>
	/// Contains the logged in person's ID's needed by the DBO. This MUST be implemented for use with the
	/// Dynamic Stored Procedure Builder so it knows what to put in the cmdObject when the client or site Id parameters are present.
	/// This class may get passed to the DBO manager.
	/// </summary>
	public interface ILoggedInDetails
	{
		/// <summary>
		/// If the user is a support agent, this property MUST be set for RVS
		/// Otherwise, it should be 0
		/// </summary>
		int AgentId {get; set;}

		/// <summary>
		/// If the user is a end user, this property MUST be set.
		/// Otherwise, it should be 0, if the user is a support agent.
		/// </summary>
		int ClientId {get; set;}

		/// <summary>
		/// The ID of the site they are loggedinto
		/// </summary>
		int SiteId {get; set;}

		/// <summary>
		/// If the user is logged in, they will have a Person ID value and hence this property MUST be set.
		/// Otherwise, it should be 0.
		/// </summary>
		int PersonId{get; set;}
		
		/// <summary>
		/// Profile and AccessLevel have no rule given here; implementers should keep them
		/// consistent with the IDs.
		/// </summary>
		string Profile {get; set;}
		string AccessLevel {get; set;}
	}
}
