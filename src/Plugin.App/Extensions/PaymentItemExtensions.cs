using Newtonsoft.Json;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Extensions
{
    public static class PaymentItemExtensions
    {
        /// <summary>
        /// T из CustomData платежа; null, если его нет или это не JSON.
        /// </summary>
        public static T GetAdditionalData<T>(this IPaymentItem payment) where T : class
        {
            var customData = payment.AdditionalData?.CustomData;

            try
            {
                // Other integrations may store any text here: non-JSON such as "paid" gives null,
                // but other JSON like {"Id":7} gives a T with unset fields.
                return string.IsNullOrEmpty(customData) ? null : JsonConvert.DeserializeObject<T>(customData);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
