/*
 * Data shapes for bonus write-off and guest check-in: a check-in payload adds the guest's phone
 * and card to the write-off fields, and a check-in result pairs the loyalty calculation with the
 * write-off outcome.
 */
using Clients.SailPlay.Models;

namespace Plugin.App.Models.Tasks
{
    public class WriteOffPayload
    {
        public Guid OrderId { get; set; }
        public decimal BonusesSpend { get; set; }
        public bool IsBonusesSpendMax { get; set; }
    }

    public class GuestCheckinPayload : WriteOffPayload
    {
        public string GuestPhone { get; set; }
        public string GuestCard { get; set; }
    }

    public class WriteOffResult
    {
        public decimal BonusesSpend { get; set; }
        public string WarnMessage { get; set; }
    }

    public class GuestCheckinResult
    {
        public CalcData CalcData { get; set; }
        public WriteOffResult WriteOffResult { get; set; }
    }

    public class TaskFailedResult
    {
        public string ErrorMessage { get; set; }
    }
}
