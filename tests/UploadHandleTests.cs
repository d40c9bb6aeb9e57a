/*
 * Checks the upload service's handle: a handle from MakeHandle deserializes to the same user name
 * with a lease still ahead, and a handle with its last byte flipped makes RenewHandle throw.
 */
using System;
using galraria.upload.webservice;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The upload tool's handle: the service's encrypted, serialized HandleEncryptor.
	/// </summary>
	public class UploadHandleTests
	{
		[Fact]
		public void HandleFromMakeHandleDecodesToTheSameUser()
		{
			string handle = new UploadWebService().MakeHandle("alice");

			HandleEncryptor he = HandleEncryptor.FromSerialize(handle);
			Assert.Equal("alice", he.UserName);
			Assert.True(he.Lease > DateTime.Now);
		}

		[Fact]
		public void TamperedHandleIsRefused()
		{
			byte[] raw = Convert.FromBase64String(new UploadWebService().MakeHandle("alice"));
			raw[raw.Length - 1] ^= 0x55;

			Assert.ThrowsAny<Exception>(() => new UploadWebService().RenewHandle(Convert.ToBase64String(raw)));
		}
	}
}
