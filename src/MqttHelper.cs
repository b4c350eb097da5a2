/*
 * Connects to an MQTT broker, subscribes to a topic prefix and passes incoming messages to Scene
 * on the main thread. The client raises its callbacks off the Unity thread, so PublishArrived only
 * puts each message in a queue. Each frame, Update empties the queue and routes every message by
 * topic to Scene.Instance.Open or Control. Update also starts a new connect attempt when the
 * client is down and the previous attempt has finished. The Q and E keys publish the two sample
 * messages.
 */
using UnityEngine;
using MqttLib;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

public class MqttHelper : MonoBehaviour
{
    public string host = "tcp://203.0.113.10:1883";
    string user = "<MQTT_USER>";
    string pwd = "<MQTT_PASSWORD>";
    IMqtt _client;
    /// <summary>
    /// Tracks the background connect so that only one attempt runs at a time.
    /// </summary>
    Task connecting;

    string sample1 = "{\"type\":0,\"path\":\"C:/Users/User/Downloads/臺灣府城隍廟/臺灣府城隍廟_01.jpg\",\"title\":\"title\",\"body\":\"body\"}";
    string sample2 = "{\"dir\":1,\"PlayOrPause\":false,\"ChangeSide\":false,\"f\":0}";

    void Start()
    {
        // A new GUID client id on each run keeps two running copies from clashing on the broker.
        _client = MqttClientFactory.CreateClient(host,Guid.NewGuid().ToString(), user, pwd, (IPersistence)null);
        _client.Connected += _client_Connected;
        _client.ConnectionLost += _client_ConnectionLost;
        _client.PublishArrived += _client_PublishArrived;
        Debug.Log("Client connecting\n");
        connecting = Task.Run(() => _client.Connect(true));
    }

    void OnDisable()
    {
        Stop();
    }

    void OnApplicationQuit()
    {
        Stop();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Q)) 
        {
            Publish("braranor/270/vr/open", sample1);
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            Publish("braranor/270/vr/control", sample2);
        }

        // Example: when the broker drops, IsConnected turns false; a new task starts only once the
        // earlier one has completed, so no attempts pile up.
        if (!_client.IsConnected && connecting.IsCompleted) 
        {
            connecting = Task.Run(() => _client.Connect(true));
        }

        // Drains every pending message in arrival order; topics under the prefix that match
        // neither case are dropped.
        while (arrived.TryDequeue(out var e))
        {
            data = (string)e.Payload;
            topic = e.Topic;
            switch (topic)
            {
                case "braranor/270/vr/open":
                    print(data);
                    Scene.Instance.Open(data);
                    break;
                case "braranor/270/vr/control":
                    Scene.Instance.Control(data);
                    break;
            }
        }
    }
    /// <summary>
    /// Concurrent because the client thread adds to it while Update removes from it.
    /// </summary>
    ConcurrentQueue<PublishArrivedArgs> arrived = new ConcurrentQueue<PublishArrivedArgs>();
    string data;
    string topic;
    bool _client_PublishArrived(object sender, PublishArrivedArgs e)
    {
        arrived.Enqueue(e);
        return true;
    }

    void _client_ConnectionLost(object sender, EventArgs e)
    {
        Debug.Log("Client connection lost\n");
    }

    void _client_Connected(object sender, EventArgs e)
    {
        Debug.Log("Client connected\n");
        // Subscribing here means every reconnect subscribes again; the # wildcard matches every
        // topic under the prefix.
        _client.Subscribe("braranor/270/vr/#", QoS.FireAndForget);
    }

    void Stop()
    {
        if (_client.IsConnected)
        {
            Debug.Log("Client disconnecting\n");
            _client.Disconnect();
            Debug.Log("Client disconnected\n");
        }
    }
    //{"type":0,"path":"C:/picture.jpg","title":"title","body":"body"}

    public void Publish(string topic,string msg)
    {
        // While disconnected the message is silently dropped; it is sent fire-and-forget and is
        // not retained.
        if (_client.IsConnected)
        { 
            _client.Publish(topic,(MqttPayload)msg,QoS.FireAndForget,false);
        }
    }
}

/// <summary>
/// JsonUtility fills these public fields by name; a field absent from the JSON keeps its default
/// value.
/// </summary>
[Serializable]
public class MqttOpen
{
    public string title;
    public string thumb;
    public int type;
    public string path;
    public string body;
}
