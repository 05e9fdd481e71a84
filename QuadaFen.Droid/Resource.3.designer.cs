#pragma warning disable 1591

namespace QuadaFen.Droid
{
	/// <summary>
	///  A mapping from logical names to physical assets.
	/// </summary>
	/// <remarks>
	///  <para>
	///  Build-time data is stored as properties on the types
	///  in this file. In addition to build-time data, the file
	///  contains function calls to help resolve run-time data.
	///  
	///  For the purpose of introspection, use the <see cref="Android.Content.Res.Resources"></see> class.
	///  </para>
	/// </remarks>
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		/// <summary>
		///  Xml resource files
		/// </summary>
		public partial class Xml
		{
			
			// aapt resource value: 0x7f140000
			public const int file_paths = 2131820544;
			
			// aapt resource value: 0x7f140001
			public const int image_share_filepaths = 2131820545;
			
			// aapt resource value: 0x7f140002
			public const int network_security_config = 2131820546;
			
			// aapt resource value: 0x7f140003
			public const int standalone_badge = 2131820547;
			
			// aapt resource value: 0x7f140004
			public const int standalone_badge_gravity_bottom_end = 2131820548;
			
			// aapt resource value: 0x7f140005
			public const int standalone_badge_gravity_bottom_start = 2131820549;
			
			// aapt resource value: 0x7f140006
			public const int standalone_badge_gravity_top_start = 2131820550;
			
			// aapt resource value: 0x7f140007
			public const int standalone_badge_offset = 2131820551;
			
			// aapt resource value: 0x7f140008
			public const int xamarin_essentials_fileprovider_file_paths = 2131820552;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}

#pragma warning restore 1591
