/*
 * Describes a payment method linked to an account by Guid, with due-date settings, and copies
 * itself through the full constructor.
 */
using System;
using System.Xml.Serialization;
using BAMAgent;

namespace BAMAgent
{
	public class PaymentType : ListItemClass
	{
		public string Version = "3.0";
		public string Name { get; set; }
		public bool bTransferType;
		public double DaysAfterCreation;
		public bool UseDayInNextMonth;
		public double DayInNextMonth = 15;
		public string FullAccountName = "";
        public Guid AccountID;

		/// <summary>
		/// Looked up from AccountID on every read and never serialized, so only the Guid is stored.
		/// </summary>
		[XmlIgnore]
		[DoNotSerialize]
		public BAMAccount Account
        {
            get { return BAMAccount.LookUpAccount(AccountID, true); }
		}

		[DoNotSerialize]
		[XmlIgnore]
		public override string SelectableName
		{
			get
			{
				return Name;
			}
		}

		public PaymentType()
		{
			Name = "";
		}
		public PaymentType(string name, bool transfertype, bool isdeletable, Guid Accountid, string FullAccountName)
		{
			// Trimming and uppercasing make "cash" and "Cash" under one account share an ID, while
			// one name under two accounts gives two IDs.
			this.ID = (Accountid.ToString() + name).Trim().ToUpper();
			Name = name;
			this.bTransferType = transfertype;
			this.AccountID = Accountid;
			this.FullAccountName = FullAccountName;
			this.bDeletable = isdeletable;
		}
		public PaymentType(string name, 
			bool transfertype, 
			bool isdeletable,
			bool useDayInNextMonth,
			double daysAfterCreation, 
			double dayInNextMonth,
			Guid Accountid, 
			string FullAccountName)
		{
			this.ID = (Accountid.ToString() + name).Trim().ToUpper();
			Name = name;
			DaysAfterCreation = daysAfterCreation;
			UseDayInNextMonth = useDayInNextMonth;
			DayInNextMonth = dayInNextMonth;
			this.AccountID = Accountid;
			this.FullAccountName = FullAccountName;
			this.bTransferType = transfertype;
			this.bDeletable = isdeletable;
			this.bUpdatable = isdeletable;
		}
		public PaymentType Copy()
		{
			// The copy gets a new idkey, and since this constructor sets bUpdatable from
			// isdeletable, the copy's bUpdatable equals this bDeletable.
			return new PaymentType(Name,
				this.bTransferType,
				bDeletable,
				UseDayInNextMonth,
				DaysAfterCreation,
				DayInNextMonth,
				this.AccountID,
				this.FullAccountName);
		}
	}
}
