namespace LocationBuilder.Properties
{
	/// <summary>
	/// The user settings: colours, grid and outline of the map, saved on exit and read at start.
	/// The defaults are those FormMain starts with.
	/// </summary>
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Beige")]
		public System.Drawing.Color AreaColor
		{
			get
			{
				return ((System.Drawing.Color)(this["AreaColor"]));
			}
			set
			{
				this["AreaColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Control")]
		public System.Drawing.Color BackgroundColor
		{
			get
			{
				return ((System.Drawing.Color)(this["BackgroundColor"]));
			}
			set
			{
				this["BackgroundColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("PeachPuff")]
		public System.Drawing.Color BuildingColor
		{
			get
			{
				return ((System.Drawing.Color)(this["BuildingColor"]));
			}
			set
			{
				this["BuildingColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("CornflowerBlue")]
		public System.Drawing.Color DapColor
		{
			get
			{
				return ((System.Drawing.Color)(this["DapColor"]));
			}
			set
			{
				this["DapColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("WhiteSmoke")]
		public System.Drawing.Color FloorColor
		{
			get
			{
				return ((System.Drawing.Color)(this["FloorColor"]));
			}
			set
			{
				this["FloorColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("LightGray")]
		public System.Drawing.Color GridColor
		{
			get
			{
				return ((System.Drawing.Color)(this["GridColor"]));
			}
			set
			{
				this["GridColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("25")]
		public int GridSize
		{
			get
			{
				return ((int)(this["GridSize"]));
			}
			set
			{
				this["GridSize"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool GridVisible
		{
			get
			{
				return ((bool)(this["GridVisible"]));
			}
			set
			{
				this["GridVisible"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Red")]
		public System.Drawing.Color LineColor
		{
			get
			{
				return ((System.Drawing.Color)(this["LineColor"]));
			}
			set
			{
				this["LineColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Black")]
		public System.Drawing.Color OutlineColor
		{
			get
			{
				return ((System.Drawing.Color)(this["OutlineColor"]));
			}
			set
			{
				this["OutlineColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("1")]
		public float OutlineWeight
		{
			get
			{
				return ((float)(this["OutlineWeight"]));
			}
			set
			{
				this["OutlineWeight"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Blue")]
		public System.Drawing.Color SelectColor
		{
			get
			{
				return ((System.Drawing.Color)(this["SelectColor"]));
			}
			set
			{
				this["SelectColor"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("2")]
		public float SelectWeight
		{
			get
			{
				return ((float)(this["SelectWeight"]));
			}
			set
			{
				this["SelectWeight"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Black")]
		public System.Drawing.Color TextColor
		{
			get
			{
				return ((System.Drawing.Color)(this["TextColor"]));
			}
			set
			{
				this["TextColor"] = value;
			}
		}
	}
}
