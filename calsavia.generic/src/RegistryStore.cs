using System;
using Microsoft.Win32;

namespace calsavia.generic
{


	/// <summary>
	/// This class provides WinReg calls through a .NET environment
	/// </summary>
	public class RegistryStore
	{
		/// <summary>
		/// Fixed, hard coded regristry path
		/// </summary>
		private const string REGISTRY_PATH = @"Razordesk";

		/// <summary>
		/// The value read from or written to the registry
		/// </summary>
		private string _value;

		/// <summary>
		/// The name of the key to change/create
		/// </summary>
		private string _name;

		public RegistryStore()
		{
		}

		/// <summary>
		/// Reads the registry value with the given name
		/// </summary>
		/// <param name="name"></param>
		public RegistryStore(string name)
		{
			
			// Every value lives under HKEY_CLASSES_ROOT\Razordesk, opened for writing, which needs
			// the rights to write there.
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(REGISTRY_PATH, true) ;

			// A missing Razordesk key gives an empty value and an empty name, so any later set
			// will throw.
			if( key == null) 
			{
                
                _value = String.Empty;
                _name = "";
                
			}else{
				// A missing value under an existing key reads as null.
				_value = (string)key.GetValue(name);
				_name = name;
			}
		}

		/// <summary>
		/// Reg value to store, e.g.  '1'
		/// </summary>
		/// <returns></returns>
		public string RegistryValue
		{
			get
			{
				return _value;
			}
			set
			{
				// The key is opened again on every set and is never created here; without it the
				// set throws.
				RegistryKey key = Registry.ClassesRoot.OpenSubKey(REGISTRY_PATH, true) ;

				if( key != null) 
				{
					_value = value;
                    key.SetValue(_name, _value);

				}else{
                    _value = "";
					throw (new Exception("Cannot set registry key " + _name));
				}
			}
		}


	}
}
