/*
 * Static builders that append receipt markup to a caller's XElement: centre elements (some
 * wrapping f2), label/value pair elements, a line element and left text. Each method only adds
 * children in a fixed order and returns nothing, so calls on one element stack their blocks in
 * call order. AddResponseData starts with the restaurant header itself.
 */
using Clients.Dejavoo.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Plugin.App.Helpers
{
    public static class ReceiptHelpers
    {
        public static void AddRestaurantData(XElement element, IOperationService operationService)
        {
            var restaurant = operationService.GetHostRestaurant();

            element.Add(
                new XElement("center", new XElement("f2", restaurant.Name)),
                new XElement("center", restaurant.Address));
        }

        public static void AddPaymentData(XElement element, IOrder order, DejavooPayData payData)
        {
            if (order != null)
            {
                // "Check #42".ToUpper() gives "CHECK #42". When there is no order, the heading is
                // left out.
                element.Add(new XElement("center", new XElement("f2", $"Check #{order.Number}".ToUpper())));
            }

            // The amount gets a literal $ and two decimals, so 25.5 prints as "$25.50".
            element.Add(
                Pair("Card:", $"{payData.CardType} {payData.CardNumber}"),
                Pair("Auth code:", payData.AuthCode),
                Pair("Reference:", payData.ReferenceId),
                Pair("AMOUNT", $"${payData.Amount:F2}"));
        }

        /// <summary>
        /// Чаевые по процентам, затем TIP, TOTAL и подпись от руки.
        /// </summary>
        public static void AddTipAreaForManuallySpecifying(XElement element, DejavooPayData payData, IOrder order,
            IEnumerable<int> tipValues)
        {
            element.Add(new XElement("line"));

            foreach (var tipValue in tipValues)
            {
                // This is decimal math on the slip amount: 18% of 40 is 40 × 18 / 100 = 7.20,
                // shown as "$7.20". An empty tipValues adds no percentage rows.
                element.Add(Pair($"{tipValue}%", $"${payData.Amount * tipValue / 100:F2}"));
            }

            element.Add(
                Pair("TIP", "__________"),
                Pair("TOTAL", "__________"),
                new XElement("left", "Signature: ____________________"));
        }

        public static void AddResponseData(XElement element, ResponseData responseData, string description,
            IOperationService operationService)
        {
            AddRestaurantData(element, operationService);
            element.Add(new XElement("center", description));

            // A null response still prints the restaurant header and the description, but no
            // fields.
            if (responseData != null)
            {
                element.Add(
                    Pair("Result code:", responseData.ResultCode),
                    Pair("Message:", responseData.Message),
                    Pair("Reference:", responseData.ReferenceId));
            }
        }

        private static XElement Pair(string left, string right)
        {
            // A null right value becomes an empty attribute, because XAttribute throws on a null
            // value.
            return new XElement("pair", new XAttribute("left", left), new XAttribute("right", right ?? ""));
        }
    }
}
