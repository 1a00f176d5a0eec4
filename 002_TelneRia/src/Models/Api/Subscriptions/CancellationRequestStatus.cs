/*
 * Reports the progress of a cancellation request identified by its guid: how many service instance
 * cancellations are still ongoing, how many are done and how many failed. The counts are plain
 * ints with no check that they add up. All members are private, so only the constructor or the
 * serializer sets them.
 */
namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class CancellationRequestStatus
    {

        public CancellationRequestStatus(string guid, int ongoingServiceInstanceCancellations, int serviceInstancesCanceled, int errors)
        {
            this.guid = guid;
            this.ongoingServiceInstanceCancellations = ongoingServiceInstanceCancellations;
            this.serviceInstancesCanceled = serviceInstancesCanceled;
            this.errors = errors;
        }

        [System.Runtime.Serialization.DataMember]
        string guid { set; get; }
        [System.Runtime.Serialization.DataMember]
        int ongoingServiceInstanceCancellations { set; get; }
        [System.Runtime.Serialization.DataMember]
        int serviceInstancesCanceled { set; get; }
        [System.Runtime.Serialization.DataMember]
        int errors { set; get; }




    }
}
