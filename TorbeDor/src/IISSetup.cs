using System;
using System.IO;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace TorbeDor
{
	/// <summary>
	/// Creates an IIS virtual directory for razordesk
	/// </summary>
	internal class IISSetup
	{
		/// <summary>
		/// The serverName string
		/// </summary>
		private string serverName;

		/// <summary>
		/// The virtual directory name to create
		/// </summary>
		private string virtualDirectoryName;

		/// <summary>
		/// The physical path of the virtual direcotory
		/// </summary>
		private string path;

		/// <summary>
		/// The version of the .net mapping to use
		/// </summary>
		private string dotNetVersion;

		/// <summary>
		/// The IIS virtual directory schema class
		/// </summary>
		public static string VirDirSchemaName = "IIsWebVirtualDir";


		/// <summary>
		/// Initializes a new instance of the <see cref="IISSetup"/> class
		/// </summary>
		public IISSetup()
		{
			serverName = "localhost";
			virtualDirectoryName = "razordesk";
			path = @"C:\Inetpub\wwwroot\razordesk";
			// Defaults to the version of the running runtime, so the script maps point at the
			// framework the tool itself runs on unless -V is given.
			dotNetVersion  = RuntimeEnvironment.GetSystemVersion();
		}

		/// <summary>
		/// Main program entry point
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			IISSetup setup = new IISSetup();
            	
			// Arguments are read in pairs: a switch, then its value. A trailing switch with no
			// value is ignored, and an unknown switch skips its following argument. Switches are
			// case-insensitive because of ToUpper, and if one is repeated the last value wins.
			for (int i = 0; i < args.Length-1; i+=2)
			{
				string arg = args[i].ToUpper();
				if (arg == "-P" || arg == "/P" || arg == "--PATH")
				{
					// get path
					setup.Path = args[i+1];
				}
				if (arg == "-S" || arg == "/S" || arg == "--SERVER")
				{
					setup.ServerName = args[i+1];
				}
				if (arg == "-V" || arg == "/V" || arg == "--VERSION")
				{
					setup.DotNetVersion = args[i+1];
				}
			}
			
			// All failures are swallowed, so the process exits normally whether or not the
			// directory was created.
			try
			{
				// create the virtual directory with read, write, execute, script and NTLM authentication
				setup.CreateVDir(true, true, true, true, true);
			}
            catch (IISSetupException)
            {
            }
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Creates a new virtual directory
		/// </summary>
		/// <param name="chkRead">Whether read access is allowed</param>
		/// <param name="chkWrite">Whether write access is allowed</param>
		/// <param name="chkExecute">Whether execute access is allowed</param>
		/// <param name="chkScript">Whether script access is allowed</param>
		/// <param name="chkAuth">Whether NTLM authentication is enabled</param>
		public bool CreateVDir(bool chkRead, bool chkWrite, bool chkExecute, bool chkScript, bool chkAuth)
		{
			DirectoryEntry entry = null;
			DirectoryEntry vdir = null;

			try
			{
				// The physical folder must already exist. This tool does not create it.
				if (!Directory.Exists(Path))
				{
					throw new IISSetupException(IISSetupException.SetupException.InvalidPath, "The path " + Path + " does not exist");
				}

				entry = new DirectoryEntry("IIS://" + ServerName + "/Schema/AppIsolated");
				
                bool parentPaths;
                // The value of "Syntax" on the AppIsolated schema entry sets parentPaths, and
                // parentPaths decides how AppCreate is called and whether AspEnableParentPaths is
                // set below. Only a bool-typed value counts; null or any other type gives false.
                object parentPathsAsObj = entry.Properties["Syntax"].Value;

                if(parentPathsAsObj is bool)
                {
                    parentPaths = true;
                }
                else
                {
                    parentPaths = false;	
                }

                entry.Dispose();
				
				try
				{
					// Always targets site number 1, the default web site, whatever ServerName is.
					// The DirectoryEntry constructor binds lazily, so a missing site usually fails
					// later, on first use of Children, and not here.
					vdir = new DirectoryEntry("IIS://" + ServerName + "/W3SVC/1/Root");
					if (vdir == null)
						throw new IISSetupException(IISSetupException.SetupException.NoDefaultWebsite, 
							"Could not locate default website");
				}
				catch (IISSetupException)
				{
					throw;
				}
				catch
				{
					throw new IISSetupException(IISSetupException.SetupException.NoDefaultWebsite, 
						"Could not locate default website");
				}

				//Loop through iis properties to check if the site exists
				foreach (DirectoryEntry ent in vdir.Children)
				{
					// Only a virtual directory with the same name is deleted. Other child types
					// with that name are left alone, and the add below may then fail.
					if (ent.Name == VirtualDirectoryName && 
						ent.SchemaClassName == "IIsWebVirtualDir")
					{
						//Delete the virtual dir
						try
						{
							// Deleting while enumerating Children is safe here only because at
							// most one child can match the name.
							vdir.Invoke( "Delete", new object[] 
	   						{ 
			  					ent.SchemaClassName, 
								ent.Name 
	   						} );	
							vdir.CommitChanges();
						}
						catch
						{
							// couldn't delete virtual directory razordesk
							throw new IISSetupException(IISSetupException.SetupException.FailedToDeleteExistingRazordeskVirtualDirectory, 
								"Failed to delete existing virtual directory called 'razordesk'");
						}
					}
				}
				// Do the actual creation of the virtual dir

				DirectoryEntry newVDir = null;
				try
				{
					// The add needs the old entry removed first, otherwise it collides with the
					// existing name.
					newVDir = vdir.Children.Add(VirtualDirectoryName, "IIsWebVirtualDir"); 

					newVDir.Properties["AccessRead"][0] = chkRead;
					newVDir.Properties["AccessExecute"][0] = chkExecute;
					newVDir.Properties["AccessWrite"][0] = chkWrite;
					newVDir.Properties["AccessScript"][0] = chkScript;
					newVDir.Properties["AuthNTLM"][0] = chkAuth;
					newVDir.Properties["EnableDefaultDoc"][0] = true; 
					newVDir.Properties["EnableDirBrowsing"][0] = false; 
					newVDir.Properties["DefaultDoc"][0] = true; 
					newVDir.Properties["Path"][0] = Path; 
                    if(!parentPaths)
                    {
					    newVDir.Properties["AspEnableParentPaths"][0] = true; 
                    }
					// Base properties are committed before ScriptMaps so that the mappings are
					// written to a directory that already exists in the metabase.
					newVDir.CommitChanges(); 


					newVDir.Properties["ScriptMaps"].Value = GetFileMappings(DotNetVersion);
					newVDir.CommitChanges(); 
		
					// This overwrites the earlier DefaultDoc value of true with the real page
					// name. SetInfo then persists it.
					newVDir.Invoke("Put", new Object[] {"DefaultDoc", "default.aspx"});

                    newVDir.Invoke("SetInfo", new Object[]{});
                    // AppCreate takes a bool when the schema reports a bool and the integer 1
                    // otherwise. Keep this branch in step with the parentPaths test above.
                    if(parentPaths)
                    {
				        newVDir.Invoke("AppCreate", new Object[]{false}); 
                    }
                    else
                    {
                        // AppCreate comes last, so the directory is registered as an application
                        // only after all its settings are stored.
                        newVDir.Invoke("AppCreate", new Object[]{1}); 
                    }
				}
				finally
				{					
					if (newVDir != null)
						newVDir.Dispose();
				}
			}
			catch (Exception)
			{
				// if we get here it means that the virtual directory couldn't
				// be created
				return false;
			}
			finally
			{
				if (vdir != null)
					vdir.Dispose();
			
				if (entry != null)
					entry.Dispose();
			}

			// Returns true only when every step succeeded.
			return true;
		}

		/// <summary>
		/// The name of the IIS server
		/// </summary>
		public string ServerName
		{
			get { return serverName; }
			set {
				    serverName=value;
			    }

		}

		/// <summary>
		/// Gets/Sets the path to the virtual directory
		/// </summary>
		public string Path
		{
			get{ return path;}
			set{path=value;}
		}

		/// <summary>
		/// Gets or sets the name of the virtual directory
		/// </summary>
		public string VirtualDirectoryName
		{
			get { return virtualDirectoryName; }
			set { virtualDirectoryName = value; }
		}

		/// <summary>
		/// The version of the DotNet runtime to load
		/// </summary>
		public string DotNetVersion
		{
			get { return dotNetVersion; }
			set {dotNetVersion = value; }
		}

		private object[] GetFileMappings(string dotNetVersion)
		{
			// Strips "\<runtime version>\" from the running runtime's folder to get the framework
			// root, then rebuilds it with the chosen version. For example,
			// "C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\" becomes
			// "C:\WINDOWS\Microsoft.NET\Framework", giving
			// "...\Framework\v1.1.4322\aspnet_isapi.dll" for version "v1.1.4322".
			string[] loadStrings = new string[] {
													RuntimeEnvironment.GetRuntimeDirectory().Replace(this.DirectorySeparatorChar + RuntimeEnvironment.GetSystemVersion() + this.DirectorySeparatorChar, ""),
													dotNetVersion,
													this.DirectorySeparatorChar
												};
			// Each entry is "extension,handler DLL,flags,verbs". The framework root is {0}, the
			// version is {1} and the separator is {2}. The .asp entry uses a fixed system path and
			// ignores the version.
			return new string []{
									string.Format(".asp,C:\\WINDOWS\\system32\\inetsrv\\asp.dll,5,GET,HEAD,POST,DEBUG"),
									string.Format(".asax,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".ascx,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".ashx,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".asmx,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".aspx,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".axd,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".vsdisco,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".rem,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".soap,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".config,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".cs,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".csproj,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".vb,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".vbproj,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".webinfo,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".licx,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".resx,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".resources,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".master,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".skin,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".compiled,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".browser,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".mdb,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".jsl,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".vjsproj,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".sitemap,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".msgx,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".ad,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".dd,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".ldd,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".sd,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".cd,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".adprototype,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".lddprototype,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".sdm,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".sdmDocument,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".ldb,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".svc,{0}{2}{1}{2}aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".mdf,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".ldf,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".java,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".exclude,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings),
									string.Format(".refresh,{0}{2}{1}{2}aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG", loadStrings)
								};
		}

		private string DirectorySeparatorChar
		{
			// The separator is a string so it can be used directly in Replace and string.Format.
			get { return Convert.ToString(System.IO.Path.DirectorySeparatorChar); }
		}

		/// <summary>
		/// This exception class handles all setup problems. The enum contained
		/// specifies what type of problem has occurred.
		/// </summary>
		private class IISSetupException : Exception
		{
			/// <summary>
			/// Server and CreationFailure are never thrown in this class.
			/// </summary>
			public enum SetupException
			{
                InvalidPath,
                NoDefaultWebsite, 
                FailedToDeleteExistingRazordeskVirtualDirectory, 
                Server,
                CreationFailure
			} 


			public SetupException ExceptionType;

			public IISSetupException(SetupException e, string msg) : base (msg)
			{
				ExceptionType = e;
			}
		}
	}
}
