/*
 * Describes one flash sale: identity and display fields, priority, restriction, cost and reward
 * arrays, start and end times, grace and recurrence settings, purchase and notification counters,
 * and nested dialog and banner information. Serialising writes the base first, then $classname,
 * then every field under its own name, and deserialising reads every field before the base. Times
 * stay long while the other numbers are narrowed to int. The arrays and nested objects each pass
 * through EvneDorTools conversion helpers.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.FlashSales
{
    public class FlashSale : SelnoRelObject { 
        public int FlashSaleId;
        public bool SaleEnabled;
        public string Name;
        public int OriginalItemId;
        public string OriginalItemDisplayName;
        public int Priority;
        public FlashSalesRestriction[] Restrictions;
        public StoreCostPackage[] Costs;
        public StoreRewardPackage[] Rewards;
        public long StartTime;
        public long EndTime;
        public int GraceTime;
        public int RecurrenceTime;
        public int RecurrenceTotal;
        public int PurchaseTotal;
        public bool MissedNotification;
        public int DisplayNotificationDialogMaxTimes;
        public int ClientDelay;
        public NotificationInformation DialogInfo;
        public BannerInformation BannerInfo;

        public FlashSale()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            // $classname is set after base.SerialiseMembers, so this name replaces any value the
            // base wrote for that key.
            json["$classname"] = "EvneDor.Store.FlashSales.FlashSale"; 
            json["FlashSaleId"] = this.FlashSaleId;
            json["SaleEnabled"] = this.SaleEnabled;
            json["Name"] = this.Name;
            json["OriginalItemId"] = this.OriginalItemId;
            json["OriginalItemDisplayName"] = this.OriginalItemDisplayName;
            json["Priority"] = this.Priority;
            // Arrays and nested objects are stored in the dictionary as the objects themselves, so
            // at this point it holds references rather than nested dictionaries.
            json["Restrictions"] = this.Restrictions;
            json["Costs"] = this.Costs;
            json["Rewards"] = this.Rewards;
            json["StartTime"] = this.StartTime;
            json["EndTime"] = this.EndTime;
            json["GraceTime"] = this.GraceTime;
            json["RecurrenceTime"] = this.RecurrenceTime;
            json["RecurrenceTotal"] = this.RecurrenceTotal;
            json["PurchaseTotal"] = this.PurchaseTotal;
            json["MissedNotification"] = this.MissedNotification;
            json["DisplayNotificationDialogMaxTimes"] = this.DisplayNotificationDialogMaxTimes;
            json["ClientDelay"] = this.ClientDelay;
            json["DialogInfo"] = this.DialogInfo;
            json["BannerInfo"] = this.BannerInfo;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Integer fields are read as long and narrowed to int; under the default unchecked
            // cast, 3000000000 becomes -1294967296, so values must stay within int range.
            this.FlashSaleId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "FlashSaleId");
            this.SaleEnabled = SafeDeserialisation.GetValueOrDefault<bool>(json, "SaleEnabled");
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            this.OriginalItemId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "OriginalItemId");
            this.OriginalItemDisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "OriginalItemDisplayName");
            this.Priority = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Priority");
            // Each array is read as a list, made into an object array and converted to its element
            // type by ConvertArray.
            this.Restrictions = EvneDorTools.ConvertArray<FlashSalesRestriction>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Restrictions")));    
            this.Costs = EvneDorTools.ConvertArray<StoreCostPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Costs")));    
            this.Rewards = EvneDorTools.ConvertArray<StoreRewardPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Rewards")));    
            // StartTime and EndTime stay long with no narrowing, unlike GraceTime and the other
            // durations and counts below.
            this.StartTime = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTime");
            this.EndTime = SafeDeserialisation.GetValueOrDefault<long>(json, "EndTime");
            this.GraceTime = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "GraceTime");
            this.RecurrenceTime = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "RecurrenceTime");
            this.RecurrenceTotal = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "RecurrenceTotal");
            this.PurchaseTotal = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "PurchaseTotal");
            this.MissedNotification = SafeDeserialisation.GetValueOrDefault<bool>(json, "MissedNotification");
            this.DisplayNotificationDialogMaxTimes = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DisplayNotificationDialogMaxTimes");
            this.ClientDelay = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "ClientDelay");
            // ConvertObject's result is cast explicitly, so a null result stays null. An object of
            // another type throws InvalidCastException, which stops the rest of Deserialise,
            // base.Deserialise included.
            this.DialogInfo = (NotificationInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "DialogInfo"));
            this.BannerInfo = (BannerInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "BannerInfo"));
            base.Deserialise(json);
        }
    }
}
