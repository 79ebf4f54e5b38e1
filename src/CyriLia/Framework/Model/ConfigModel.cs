/*
 * Keeps one configuration entry per row, tagged by ConfigType, with its value stored in
 * CryptoValue and read back as a string, a bool or an int.
 */
using System;
using SQLite;
using CyriLia.Framework.Config;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model {
	[InstanceIoC(SpecificType = typeof(IConfigModel))]
	public class ConfigModel :  Repository.Model, IConfigModel
	{
        [PrimaryKey]
		[AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        [JsonIgnore]
		public ConfigType ConfigType { get; set; }

        public string CryptoValue { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Value
        {
            get
            {
                return GetCryptValue(nameof(CryptoValue));
            }
            set
            {
                SetCryptValue(nameof(CryptoValue), value);
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false" in any case, and null gives false. Any
        /// other text throws, and the exception is caught, so "1" also reads as false.
        /// </summary>
        [Ignore]
        public bool ValueAsBool
		{
			get
			{
				bool val = false;
				try
				{
					val = Convert.ToBoolean(Value);
				}
				catch (Exception) {}
				return val;
			}
		}

        /// <summary>
        /// Null gives 0. Text that is not an integer, or that exceeds Int32, makes Convert.ToInt32
        /// throw; the exception is caught, so "abc" reads as 0.
        /// </summary>
        [Ignore]
        public int ValueAsInt
        {
            get
            {
                int val = 0;
                try
                {
                    val = Convert.ToInt32(Value);
                }
                catch (Exception) { }
                return val;
            }
        }
    }
}
