using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CATI.Core.Models
{
	/// <summary>
	/// Holds one interviewer's bank account record with value equality over every field except
	/// SaveDetails. Equals, GetHashCode and the == and != operators all use that same set of
	/// fields, so two records compare equal and hash alike when their stored fields match. Clone
	/// produces a copy that is equal to the original in this sense. SaveDetails is kept out of JSON
	/// and out of equality, but Clone still copies it.
	/// </summary>
	public class BankDetails
	{
		public long Id { get; set; }
		public int Version { get; set; }
		public DateTime? CreatedDate { get; set; }
		public DateTime? ModifiedDate { get; set; }
		public long InterviewerId { get; set; }
		public string BankName { get; set; }
		public string BankBranchName { get; set; }
		public string EncBankBranchNumber { get; set; }
		public string AccountName { get; set; }
		public string EncAccountNumber { get; set; }
		public string EncSwiftIBanNumber { get; set; }
		public string Currency { get; set; }
		public string Country { get; set; }
		/// <summary>
		/// Newtonsoft skips this flag when serializing and deserializing, so it exists only in
		/// memory. It is also left out of Equals and GetHashCode, so two records that differ only
		/// here are equal.
		/// </summary>
		[JsonIgnore]
		public bool SaveDetails { get; set; }
		/// <summary>
		/// Copies every property into a new instance. All of them are value types or immutable
		/// strings, so changing the copy never changes the original. The copy equals the original
		/// under Equals.
		/// </summary>
		public BankDetails Clone()
		{
			return new BankDetails
			{
				Id = Id,
				Version = Version,
				CreatedDate = CreatedDate,
				ModifiedDate = ModifiedDate,
				InterviewerId = InterviewerId,
				BankName = BankName,
				BankBranchName = BankBranchName,
				EncBankBranchNumber = EncBankBranchNumber,
				AccountName = AccountName,
				EncAccountNumber = EncAccountNumber,
				EncSwiftIBanNumber = EncSwiftIBanNumber,
				Currency = Currency,
				Country = Country,
				SaveDetails = SaveDetails
			};
		}
		public override int GetHashCode()
		{
			// Folds each compared field into the hash by multiply-and-add, in the same order that
			// Equals checks them. SaveDetails is left out so that equal records always get equal
			// hashes; adding a field to Equals without adding it here would still keep that rule,
			// but not the reverse.
			var hashCode = 436923920;
			hashCode = hashCode * -1521134295 + Id.GetHashCode();
			hashCode = hashCode * -1521134295 + Version.GetHashCode();
			hashCode = hashCode * -1521134295 + CreatedDate.GetHashCode();
			hashCode = hashCode * -1521134295 + ModifiedDate.GetHashCode();
			hashCode = hashCode * -1521134295 + InterviewerId.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BankName);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(BankBranchName);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(EncBankBranchNumber);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AccountName);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(EncAccountNumber);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(EncSwiftIBanNumber);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Currency);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Country);
			return hashCode;
		}
		/// <summary>
		/// Returns false for null. Otherwise the argument is cast to BankDetails and compared field
		/// by field, stopping at the first mismatch. Nullable dates that are null on both sides
		/// count as equal.
		/// </summary>
		public override bool Equals(object Obj)
		{
			if (Obj == null)
			{
				return false;
			}
			var bank2 = (BankDetails)Obj;
			if (Id.Equals(bank2.Id))
			{
				if (Version.Equals(bank2.Version))
				{
					if (CreatedDate.Equals(bank2.CreatedDate))
					{
						if (ModifiedDate.Equals(bank2.ModifiedDate))
						{
							// Fields that are null on both sides count as equal.
							if (
							   InterviewerId.Equals(bank2.InterviewerId) &&
							   Equals(BankName, bank2.BankName) &&
							   Equals(BankBranchName, bank2.BankBranchName) &&
							   Equals(EncBankBranchNumber, bank2.EncBankBranchNumber) &&
							   Equals(AccountName, bank2.AccountName) &&
							   Equals(EncAccountNumber, bank2.EncAccountNumber) &&
							   Equals(EncSwiftIBanNumber, bank2.EncSwiftIBanNumber) &&
							   Equals(Currency, bank2.Currency) &&
							   Equals(Country, bank2.Country)
							   )
								return true;
						}
					}
				}
			}
			return false;
		}
		public static bool operator ==(BankDetails bank1, BankDetails bank2)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(bank1, bank2))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)bank1 == null) || ((object)bank2 == null))
			{
				return false;
			}

			// Both operands are known to be non-null here, so the value comparison is handed to
			// Equals.
			return bank1.Equals(bank2);
		}
		public static bool operator !=(BankDetails bank1, BankDetails bank2)
		{

			// If both are null, or both are same instance, return false.
			if (System.Object.ReferenceEquals(bank1, bank2))
			{
				return false;
			}

			// If one is null, but not both, return true.
			if (((object)bank1 == null) || ((object)bank2 == null))
			{
				return true;
			}

			return !bank1.Equals(bank2);
		}
	}
}
