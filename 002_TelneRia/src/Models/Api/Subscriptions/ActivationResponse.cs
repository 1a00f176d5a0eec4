/*
 * Holds the cart details, a message and a success flag returned by an activation call. All five
 * properties are private, so other code sets them only through the constructor; they still take
 * part in serialization, because a data contract serializer honours DataMember on private members.
 */
namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class ActivationResponse
    {

        public ActivationResponse(string cartId, string cartType, string cartUrl, string message, bool success)
        {
            this.cartId = cartId;
            this.cartType = cartType;
            this.cartUrl = cartUrl;
            this.message = message;
            this.success = success;
        }

        [System.Runtime.Serialization.DataMember]
        string cartId { set; get; }
        [System.Runtime.Serialization.DataMember]
        string cartType { set; get; }
        [System.Runtime.Serialization.DataMember]
        string cartUrl { set; get; }
        [System.Runtime.Serialization.DataMember]
        string message { set; get; }
        [System.Runtime.Serialization.DataMember]
        bool success { set; get; }

    }

}
