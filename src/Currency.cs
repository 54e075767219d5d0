using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using BAMAgent;
#if !SILVERLIGHT
using System.Windows;
#endif

namespace BAMAgent
{
	public class Currency : ListItemClass, INotifyPropertyChanged
	{
		public static ListBAMObjects<Currency> ListCurrencies = null;
		public string Code { get; set; }
		public string Symbol { get; set; }
		public string Name = "";
		public SerializableDictionary<string, double> Rates = new SerializableDictionary<string, double>();

        [XmlIgnore]
        [DoNotSerialize]
        public DateTime LastRateUpdate;
		[XmlIgnore]
		[DoNotSerialize]
		public double _ConversionRate;
		[XmlIgnore]
		[DoNotSerialize]
		public double ConversionRate
		{
			get
			{
				return _ConversionRate;
			}
			set
			{
				_ConversionRate = value;
				NotifyPropertyChanged("ConversionRate");
			}
		}
		[DoNotSerialize]
		[XmlIgnore]
		public override string SelectableName
		{
			get
			{
				return Code + " - " + Name;
			}
		}

		public Currency() { }

		public Currency(string Code, string Name, string Symbol)
		{
			this.idkey = System.Guid.NewGuid();
			this.Code = Code;
			this.Name = Name;
			this.Symbol = Symbol;
			ID = Code.Trim().ToUpper();
		}
		public Currency Copy()
		{
			Currency NewCurrency = new Currency(Code, Name, Symbol);
			foreach (KeyValuePair<string, double> Rate in Rates)
				NewCurrency.Rates.Add(Rate.Key, Rate.Value);
			return NewCurrency;
		}

		public double GetRate(Currency Targetedcurrency, bool bDownloadFromWeb)
		{
			if (Rates.ContainsKey(Targetedcurrency.Code))
				ConversionRate = Rates[Targetedcurrency.Code];
			else
				ConversionRate = 0;
			return ConversionRate;
		}
		public void SetRate(Currency Targetedcurrency, double rate)
		{
			ConversionRate = rate;
			Rates[Targetedcurrency.Code] = rate;
		}
		public static Currency Lookup(Currency SearchedCurrency)
		{
			foreach (Currency item in ListCurrencies)
				if (item.Code == SearchedCurrency.Code)
					return item;
			return SearchedCurrency;
		}

		public static string[,] AllCurrencies = new string[,] {
        {"AED", "UAE Dirham",                           "د.إ.\u200F"},
        {"AFN",     "Afghani", 								"؋"},
        {"ALL",     "Albanian Lek", 							"Lek"},
		{"AMD",     "Armenian Dram",							"AMD"},
		{"ARS",     "Argentine Peso",						"$"},
		{"AUD",     "Australian Dollar",						"$"},
		{"AZM",     "Azerbaijanian Manat",					"man."},
		{"BAM",     "Convertible Marks",						"KM"},
		{"BDT",     "Bangladeshi Taka",						"৳"},
		{"BGL",     "Bulgarian Lev", 						"лв"},
		{"BHD",     "Bahraini Dinar",                        "د.ب.\u200F"},
		{"BND",     "Brunei Dollar",							"$"},
		{"BOB",     "Boliviano",								"$b"},
		{"BRL",     "Real",      							"R$"},
		{"BYB",     "Belarusian Ruble", 						"р."},
		{"BZD",     "Belize Dollar",							"BZ$"},
        {"CAD",     "Canadian Dollar",                       "$"},
        {"CHF",		"Swiss Franc",                           "CHF"},
        {"CLP",		"Chilean Peso",                          "$"},
        {"CNY",		"PRC Yuan Renminbi" ,                     "￥"},
        {"CNY",		"PRC Renminbi",                          "¥"},
        {"COP",		"Colombian Peso",                          "$"},
		{"CRC",		"Costa Rican Colon",                         "₡"},
		{"CSD",		"Serbian Dinar",                         "Дин."},
        {"CZK",		"Czech Koruna",                            "Kč"},
        {"DKK",		"Danish Krone",                            "kr"},
        {"DOP",		"Dominican Peso",                          "RD$"},
        {"DZD",		"Algerian Dinar",                         "د.ج.\u200F"},
        {"EEK",		"Estonian Kroon",                            "kr"},
        {"EGP",		"Egyptian Pound",                         "ج.م.\u200F"},
        {"ETB",		"Ethiopian Birr",                           "ETB"},
        {"EUR",		"Euro",                                       "€"},
        {"GBP",		"UK Pound Sterling",                           "£"},
        {"GEL",		"Lari",                                      "Lari"},
        {"GTQ",		"Guatemalan Quetzal",                           "Q"},
        {"HKD",		"Hong Kong Dollar",                         "HK$"},
        {"HNL",		"Honduran Lempira",                           "L."},
        {"HRK",		"Croatian Kuna",                             "kn"},
        {"HUF",		"Hungarian Forint",                          "Ft"},
        {"IDR",		"Indonesian Rupiah",                         "Rp"},
        {"ILS",		"Israeli New Shekel",                         "₪"},
        {"INR",		"Indian Rupee;",                            "Rs."},
        {"IRR",		"Iranian Rial",                              "ريال"},
        {"IQD",		"Iraqi Dinar",                            "د.ع.\u200F"},
        {"ISK",		"Icelandic Krona",                            "kr."},
        {"JMD",		"Jamaican Dollar",                            "J$"},
        {"JOD",		"Jordanian Dinar",                         "د.ا.\u200F"},
        {"JPY",		"Japanese Yen",                               "¥"},
        {"KES",		"Kenyan Shilling",                            "S"},
        {"KGS",		"som",                                       "сом"},
        {"KHR",		"Riel",                                      "KHR"},
        {"KRW",		"Korean Won",                                "₩"},
        {"KZT",		"Tenge",                                      "Т"},
        {"KWD",		"Kuwaiti Dinar",                          "د.ك.\u200F"},
        {"LAK",		"Kip",                                       "₭"},
        {"LBP",		"Lebanese Pound",                         "ل.ل.\u200F"},
        {"LKR",		"Sri Lanka Rupee",                          "LKR"},
        {"LTL",		"Lithuanian Litas",                          "Lt"},
        {"LVL",		"Latvian Lats",                              "Ls"},
        {"LYD",		"Libyan Dinar",                            "د.ل.\u200F"},
        {"MAD",		"Moroccan Dirham",                        "د.م.\u200F"},
        {"MKD",		"Macedonian Denar",                         "ден."},
        {"MNT",		"Tugrik",                                    "₮"},
        {"MOP",		"Macao Pataca",                              "MOP"},
        {"MVR",		"Rufiyaa",                                   "MVR"},
        {"MXN",		"Mexican Peso",                               "$"},
        {"MYR",		"Malaysian Ringgit",                         "RM"},
        {"NGN",     "Nigerian Naira",                            "N"},
        {"NIO",		"Nicaraguan Cordoba Oro",                     "C$"},
        {"NOK",		"Norwegian Krone",                           "kr"},
        {"NPR",		"Nepalese Rupees",                          "NPR"},
        {"NZD",		"New Zealand Dollar",                         "$"},
        {"OMR",		"Rial Omani",                             "ر.ع.\u200F"},
        {"PAB",		"Panamanian Balboa",                          "B/."},
        {"PEN",		"Peruvian Nuevo Sol",                         "S/."},
        {"PHP",		"Philippine Peso",                            "Php"},
        {"PKR",		"Pakistan Rupee",                            "Rs"},
        {"PLN",		"Polish Zloty",                              "zł"},
        {"PYG",		"Paraguay Guarani",                           "Gs"},
        {"QAR",		"Qatari Rial",                            "ر.ق.\u200F"},
        {"SGD",		"Singapore Dollar",                           "$"},
        {"SYP",		"Syrian Pound",                           "ل.س.\u200F"},
        {"ROL",		"Romanian Leu",                             "lei"},
        {"RSD",		"Serbian Dinar",                         "Дин."},
        {"RUR",		"Russian Ruble",                             "р."},
        {"RUB",		"Russian Ruble",                              "с."},
        {"RUB",		"Russian Ruble",                              "һ."},
        {"RWF",		"Rwandan Franc",                            "RWF"},
        {"SAR",		"Saudi Riyal",                           "ر.س.\u200F"},
        {"SEK",		"Swedish Krona",                             "kr"},
        {"THB",		"Thai Baht",                                  "฿"},
        {"TJS",		"Ruble",                                     "т.р."},
        {"TMT",		"Turkmen manat",                              "m."},
        {"TND",		"Tunisian Dinar",                         "د.ت.\u200F"},
        {"TRY",		"Turkish Lira",                              "TL"},
        {"TTD",		"Trinidad Dollar",                           "TT$"},
        {"TWD",		"New Taiwan Dollar",                         "NT$"},
        {"UAH",		"Ukrainian Grivna",                         "грн."},
        {"USD",		"US Dollar",                                  "$"},
        {"UYU",		"Peso Uruguayo",                             "$U"},
        {"UZS",		"Uzbekistan Sum",                            "сўм"},
        {"VEB",		"Venezuelan Bolivar",                         "Bs"},
        {"VND",		"Vietnamese Dong",                            "₫"},
        {"XOF",		"XOF Senegal",                               "XOF"},
        {"YER",		"Yemeni Rial",                            "ر.ي.\u200F"},
        {"ZAR",		"South African Rand",                         "R"},
        {"ZWD",		"Zimbabwe Dollar",                           "Z$"}
            };
	}


	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>
		: Dictionary<TKey, TValue>, IXmlSerializable
	{
		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			bool wasEmpty = false;
			if (reader.IsEmptyElement) wasEmpty = true;
			reader.Read();

			if (wasEmpty)
				return;

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				reader.ReadStartElement("item");

				reader.ReadStartElement("key");
				TKey key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement("value");
				TValue value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();

				this.Add(key, value);

				reader.ReadEndElement();
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			foreach (TKey key in this.Keys)
			{
				writer.WriteStartElement("item");

				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, key);
				writer.WriteEndElement();

				writer.WriteStartElement("value");
				TValue value = this[key];
				valueSerializer.Serialize(writer, value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
		#endregion
	}

	// Custom attributes
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotSerialize : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotChecksum : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializerId : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class SerializerAttribute : Attribute
	{
		internal Type SerializesType = null;
		/// <summary>
		/// Contructor for SerializerAttributes.
		/// </summary>
		/// <param name="serializesType">The type that the serializer can serialize</param>
		public SerializerAttribute(Type serializesType)
		{
			this.SerializesType = serializesType;
		}
	}
}
