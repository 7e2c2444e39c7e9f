/*
 * JSON body for the bulk-register call; RegisterManyAsync fills only SubscriptionMethod and
 * Subscribers, so both send flags stay false.
 */
using System.Collections.Generic;

namespace Daldavex.Messaging.Synchronizer.Core.Models
{
    public class AddSubscribersRequest
    {
        public bool SendEmail { get; set; }
        public bool SendSms { get; set; }
        
        public short SubscriptionMethod { get; set; }

        public List<Subscriber> Subscribers { get; set; }
    }
}
