/*
 * Carries one guest's id, phone, wallet id and balance before top-up, plus a flag for a new guest.
 * TopUpAmount is not set by the constructor, so it stays 0 until assigned.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;

namespace ObriRel.BizLoyalty.DTOs
{
    public class CustomerData
    {
        public Guid Id;
        public string Phone;
        public decimal TopUpAmount;
        public decimal BalanceBeforeTopUp;
        public string WalletId;
        public Boolean IsNewGuest;

        public CustomerData(Guid id, string phone, decimal balance, string walletId, bool isNewGuest = false)
        {
            Id = id;
            Phone = phone;
            BalanceBeforeTopUp = balance;
            WalletId = walletId;
            IsNewGuest = isNewGuest;
        }
    }
}
