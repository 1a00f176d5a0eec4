/*
 * Wraps a Subscription container together with the array of ServiceInstance objects under it, both
 * exposed to serialization; the constructor only stores the two references as given.
 */
namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class ServiceInstancesCollection
    {

        public ServiceInstancesCollection(Subscription conatainer, ServiceInstance[] productInstances)
        {
            this.conatainer = conatainer;
            this.productInstances = productInstances;
        }

        [System.Runtime.Serialization.DataMember]
        public Subscription conatainer { set; get; }
        [System.Runtime.Serialization.DataMember]
        public ServiceInstance[] productInstances { set; get; }


    }
}
