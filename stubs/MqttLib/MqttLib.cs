// Replacement for the MqttLib client library: only the members MqttHelper calls, over MQTTnet.
using System;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;

namespace MqttLib
{
    public enum QoS { FireAndForget }

    public interface IPersistence { }

    public class MqttPayload(string text)
    {
        readonly string text = text;
        public static explicit operator MqttPayload(string text) => new MqttPayload(text);
        public static explicit operator string(MqttPayload payload) => payload.text;
    }

    public class PublishArrivedArgs : EventArgs { public string Topic; public MqttPayload Payload; }

    public delegate bool PublishArrivedDelegate(object sender, PublishArrivedArgs e);

    public interface IMqtt
    {
        event EventHandler Connected, ConnectionLost;
        event PublishArrivedDelegate PublishArrived;
        bool IsConnected { get; }
        void Connect(bool cleanStart);
        void Subscribe(string topic, QoS qos);
        void Publish(string topic, MqttPayload payload, QoS qos, bool retained);
        void Disconnect();
    }

    public static class MqttClientFactory
    {
        public static IMqtt CreateClient(string connString, string clientId, string username, string password, IPersistence persistence)
        {
            Uri uri = new Uri(connString);
            return new MqttClient(new MqttClientOptionsBuilder().WithTcpServer(uri.Host, uri.Port).WithClientId(clientId).WithCredentials(username, password));
        }
    }

    class MqttClient : IMqtt
    {
        readonly IMqttClient client = new MQTTnet.MqttClientFactory().CreateMqttClient();
        readonly MqttClientOptionsBuilder options;
        bool disconnecting;

        public event EventHandler Connected, ConnectionLost;
        public event PublishArrivedDelegate PublishArrived;

        public MqttClient(MqttClientOptionsBuilder options)
        {
            this.options = options;
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected && !disconnecting)
                {
                    ConnectionLost?.Invoke(this, EventArgs.Empty);
                }
                return Task.CompletedTask;
            };
            client.ApplicationMessageReceivedAsync += e =>
            {
                PublishArrived?.Invoke(this, new PublishArrivedArgs { Topic = e.ApplicationMessage.Topic, Payload = new MqttPayload(e.ApplicationMessage.ConvertPayloadToString()) });
                return Task.CompletedTask;
            };
        }

        public bool IsConnected => client.IsConnected;

        // Blocks until connected, or throws.
        public void Connect(bool cleanStart)
        {
            disconnecting = false;
            client.ConnectAsync(options.WithCleanSession(cleanStart).Build()).GetAwaiter().GetResult();
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public void Subscribe(string topic, QoS qos) => client.SubscribeAsync(topic, (MqttQualityOfServiceLevel)qos).GetAwaiter().GetResult();

        public void Publish(string topic, MqttPayload payload, QoS qos, bool retained) => client.PublishStringAsync(topic, (string)payload, (MqttQualityOfServiceLevel)qos, retained).GetAwaiter().GetResult();

        public void Disconnect()
        {
            disconnecting = true;
            client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}
