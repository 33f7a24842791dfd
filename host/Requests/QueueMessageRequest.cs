namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the ActiveMQHandler calls: the queue, and the message's key, status and text where the call takes them.</summary>
    public class QueueMessageRequest
    {
        public string queueName;
        public string id;
        public string status;
        public string message;
    }
}
