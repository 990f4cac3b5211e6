// Stand-in for iikoFront's plug-in API (Resto.Front.Api.Data): the host's data, plain settable classes.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        IReadOnlyList<IPaymentItem> Payments { get; }

        IReadOnlyList<IPaymentItem> Donations { get; }

        IReadOnlyList<Table> Tables { get; }

        User Waiter { get; }

        bool IsBanquetOrder { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];

        public IReadOnlyList<IPaymentItem> Donations { get; set; } = new IPaymentItem[0];

        public IReadOnlyList<Table> Tables { get; set; } = new Table[0];

        public User Waiter { get; set; }

        public bool IsBanquetOrder { get; set; }
    }

    public class Table
    {
        public int Number { get; set; }
    }

    public class User
    {
        public string Name { get; set; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
        Guid Id { get; }

        decimal Sum { get; }

        PaymentType Type { get; }

        PaymentAdditionalData AdditionalData { get; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }

        public decimal Sum { get; set; }

        public PaymentType Type { get; set; }

        public PaymentAdditionalData AdditionalData { get; set; }
    }

    public class PaymentType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public class PaymentAdditionalData
    {
        public string CustomData { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
        string FriendlyName { get; }

        string SerialNumber { get; }
    }

    public class CashRegisterInfo : ICashRegisterInfo
    {
        public string FriendlyName { get; set; }

        public string SerialNumber { get; set; }
    }

    public class CashRegisterChequeExtensions
    {
        public List<Document> BeforeCheque { get; set; } = new List<Document>();

        public List<Document> AfterCheque { get; set; } = new List<Document>();
    }

    public class BeforeDoCheckActionResult
    {
        public List<Document> AfterCheque { get; set; }
    }

    public class CafeSession
    {
        public int Number { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }

        public int OrderNumber { get; set; }

        public DateTime OperationTime { get; set; }

        public string CashierName { get; set; }

        public decimal ResultSum { get; set; }

        public decimal CashPayment { get; set; }

        public List<ChequePaymentItem> CashPayments { get; set; } = new List<ChequePaymentItem>();

        public List<ChequePaymentItem> CardPayments { get; set; } = new List<ChequePaymentItem>();
    }

    public class ChequePaymentItem
    {
        public string Name { get; set; }

        public decimal Sum { get; set; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }

    public class Printer
    {
        public string Name { get; set; }

        public List<Document> Documents { get; } = new List<Document>();
    }
}
