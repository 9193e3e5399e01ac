/*
 * Moves a row of clouds sideways across this RectTransform. Start clones InitCloud to the right
 * until the row spans the container's width. Update shifts every cloud by MoveDelta each frame and
 * recycles the cloud that has left the area to the other end of the row, with a new random sprite,
 * gap and height. CloudList is kept ordered from left to right, and the recycling depends on that
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HorizontalMoveCloud : MonoBehaviour
{
    public Sprite[] CloudSprites;
    public Transform InitCloud;
    public float MoveDelta = 2f;
    List<Transform> CloudList = new List<Transform>();
    Vector3 MoveDeltaVector;
    Rect MaxRect;
    Rect FirstRect;
    void Start()
    {
        Transform Last = InitCloud;
        Transform next = Last;
        Rect CurrentRect = (next as RectTransform).rect;
        MaxRect = (transform as RectTransform).rect;
        MoveDeltaVector = new Vector3(MoveDelta, 0, 0);
        FirstRect = CurrentRect;
        FirstRect.x = Last.localPosition.x;
        FirstRect.y = Last.localPosition.y;
        CloudList.Add(InitCloud);
        while (true)
        {
            // Measured from InitCloud, so the first pass never breaks, and a container of zero
            // width still produces one clone.
            if (Mathf.Abs(next.localPosition.x - Last.localPosition.x) >= MaxRect.width)
            {
                break;
            }
            Transform copy = Instantiate(InitCloud, transform);
            // Steps right by the previous cloud's width. Random.Range(-5, 6) is -5..5, so the
            // height is a multiple of 50 from -250 to 250.
            copy.localPosition = next.localPosition + new Vector3(CurrentRect.width, Random.Range(-5, 6) * 50, 0);
            int cloudIndex = Random.Range(0, CloudSprites.Length);
            Image CloudImage = copy.GetComponent<Image>();
            CloudImage.sprite = null;
            CloudImage.sprite = CloudSprites[cloudIndex];
            // SetNativeSize resizes the clone to its sprite, so the next step uses the new width
            // read below.
            CloudImage.SetNativeSize();
            CloudList.Add(copy);
            next = copy;
            CurrentRect = (next as RectTransform).rect;
        }
    }
    float RandomOffset()
    {
        // Gives an extra gap of 0 to 290 in steps of 10.
        return Random.Range(0, 30) * 10;
    }
    void Update()
    {
        // Movement is per frame, not scaled by deltaTime, so the speed in units per second follows
        // the frame rate.
        for (int i = 0; i < CloudList.Count; i++)
        {
            CloudList[i].localPosition += MoveDeltaVector;
        }
        if (MoveDelta > 0)
        {
            int index = CloudList.Count - 1;
            RectTransform last = CloudList[index] as RectTransform;
            // For example, with a container 1000 wide and a cloud 200 wide, the last cloud is
            // recycled once x > 600.
            if (last.localPosition.x > (MaxRect.width + last.rect.width) / 2)
            {
                Transform first = CloudList[0];
                CloudList.RemoveAt(index);
                CloudList.Insert(0, last);
                UpdateCloudSprite(last);
                Vector3 newpos = first.localPosition;
                // Reads the width after UpdateCloudSprite, so the gap fits the new sprite. The
                // cloud goes to the left of the current first one.
                newpos.x -= last.rect.width + RandomOffset();
                newpos.y = Random.Range(-5, 6) * 50;
                last.localPosition = newpos;
            }
        }
        else
        {
            RectTransform first = CloudList[0] as RectTransform;
            // For example, with widths 1000 and 200, the first cloud is recycled once x < -700.
            if (first.localPosition.x < -(MaxRect.width / 2 + first.rect.width))
            {
                Transform last = CloudList[CloudList.Count - 1];
                CloudList.RemoveAt(0);
                CloudList.Add(first);
                UpdateCloudSprite(first);
                Vector3 newpos = last.localPosition;
                newpos.x += first.rect.width + RandomOffset();
                newpos.y = Random.Range(-5, 6) * 50;
                first.localPosition = newpos;
            }
        }

    }
    void UpdateCloudSprite(Transform Cloud)
    {
        int cloudIndex = Random.Range(0, CloudSprites.Length);
        Image CloudImage = Cloud.GetComponent<Image>();
        CloudImage.sprite = null;
        CloudImage.sprite = CloudSprites[cloudIndex];
        CloudImage.SetNativeSize();
    }
}
