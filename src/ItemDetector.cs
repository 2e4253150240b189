/*
 * Subscribes on Awake to OnCloseCoinDetected messages and turns the sign to face the Transform
 * carried as the message data.
 */
using UnityEngine;

public class ItemDetector : MonoBehaviour
{
    public Transform Transform;
    public Transform SignTransform;
    private Transform lastTrigger;

    void Awake()
    {
        com.ootii.Messages.MessageDispatcher.AddListener("OnCloseCoinDetected", OnCloseCoinDetected);
    }

    void OnCloseCoinDetected(com.ootii.Messages.IMessage rMessage)
    {
        SignTransform.LookAt(rMessage.Data as Transform);
    }
}
