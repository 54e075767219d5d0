/*
 * Describes an expense or income post with its currency and an optional target budget, found by
 * name when built.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using BAMAgent;

namespace BAMAgent
{
	public class Post : ListItemClass
	{
		public string Version = ScheduledAgent.Version;
		public string Name { get; set; }
		public string Comment = "";
		public Currency CurrencyRef = new Currency();
		public bool bExpensesPost = true;
		public string TargetBudgetID = ScheduledAgent.NOTDEFINED;

		public double OperationsAmount;
		public DateTime OperationsAmountDate;

		public static ListBAMObjects<Post> ListPosts;

		public Post()
		{
			Name = "";
		}
		public Post(string Name, string Comment, bool bexpensespost, string BudgetName, string Category)
		{
			this.Name = Name;
			ID = Name.ToUpper();
			this.Comment = Comment;
			if (Category != "")
				this.Category = Category;
			this.bExpensesPost = bexpensespost;
			// An empty budget name skips the lookup, leaving TargetBudgetID at
			// ScheduledAgent.NOTDEFINED.
			if (BudgetName != "")
				TargetBudgetID = Budget.Lookup(BudgetName, true).ID;
			CurrencyRef = ScheduledAgent.PhoneCurrentCurrency.Copy();
		}

		public Post Copy()
		{
			// An empty budget name skips the lookup; the initializer then restores ID and
			// TargetBudgetID, but CurrencyRef is the phone's current currency, not this post's.
			return new Post(Name, Comment, bExpensesPost, "", Category)
			{
				ID = this.ID,
				TargetBudgetID = TargetBudgetID,
				
			};
		}
	}
}
