// The year's recap told as a chat with Kate: loads the player's recap messages (`general.yearlyRecap`) and shows them one by one,
// each after a "writing..." bubble.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class YearlyRecapView : MonoBehaviour
{
    public static YearlyRecapView Instance;

    [SerializeField] private Transform messagesLayout = null;
    [SerializeField] private GameObject messagePrefab = null;
    [SerializeField] private GameObject writingBubble = null;
    [SerializeField] private float writingDuration = 1.5f;

    private List<YearlyRecapMessage> messages = new List<YearlyRecapMessage>();
    private Coroutine showMessagesCr;

    public YearlyRecapView()
    {
        Instance = this;
    }

    public void ShowCall()
    {
        API.DoSingleApiCall(new APICall("general.yearlyRecap", new Dictionary<string, object>(), (data, errors) =>
        {
            // On error only the first error message is shown, and the previous messages and view
            // state stay as they were.
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                return;
            }

            messages.Clear();
            // A reply without "messages" leaves the list empty, so the view opens with nothing to
            // reveal.
            if (data.Exist("messages"))
            {
                foreach (object m in data.Get("messages") as List<object>)
                {
                    messages.Add(new YearlyRecapMessage(new Data(m)));
                }
            }

            // The shown flag is saved as soon as the reply is parsed, before any message is
            // revealed.
            SaveHandler.SetValue("YEARLY_RECAP_SHOWN", true);
            Show();
        }, null));
    }

    private void Show()
    {
        gameObject.SetActive(true);
        foreach (Transform child in messagesLayout)
        {
            // The writing bubble lives in the same layout and is reused, so it is kept while the
            // old messages are cleared.
            if (child.gameObject != writingBubble)
                Destroy(child.gameObject);
        }
        // Stopping the previous reveal keeps two sequences from adding messages at the same time.
        if (showMessagesCr != null)
            StopCoroutine(showMessagesCr);
        showMessagesCr = StartCoroutine(ShowMessages());
    }

    private IEnumerator ShowMessages()
    {
        foreach (YearlyRecapMessage message in messages)
        {
            writingBubble.SetActive(true);
            // Moved last so the bubble sits under the messages already shown. Each message waits
            // writingDuration, so 4 messages at 1.5 s take 6 s.
            writingBubble.transform.SetAsLastSibling();
            yield return new WaitForSeconds(writingDuration);
            writingBubble.SetActive(false);
            Instantiate(messagePrefab, messagesLayout, false).GetComponent<YearlyRecapMessagePrefab>().SetMessage(message);
        }
        showMessagesCr = null;
    }

    public void OnClose()
    {
        if (showMessagesCr != null)
            StopCoroutine(showMessagesCr);
        showMessagesCr = null;
        gameObject.SetActive(false);
    }
}
