using UnityEngine;

namespace Map
{
    // The warp panel's region title set along an arc: one label per letter, spread evenly over arcDegrees
    // on a circle of the given radius, each letter turned to follow the curve.
    public class CircularText : MonoBehaviour
    {
        public float radius = 120f;
        public float arcDegrees = 90f;
        public int fontSize = 24;
        public string text = "";

        public void BuildText(string newText)
        {
            text = newText ?? "";
            for (int i = transform.childCount - 1; i >= 0; i--)
                Destroy(transform.GetChild(i).gameObject);

            float step = text.Length > 1 ? arcDegrees / (text.Length - 1) : 0f;
            for (int i = 0; i < text.Length; i++)
            {
                float angle = arcDegrees * 0.5f - step * i;
                var letterObject = new GameObject("Letter" + i);
                letterObject.layer = gameObject.layer;
                letterObject.transform.SetParent(transform, false);
                letterObject.transform.localPosition = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad) * radius, Mathf.Cos(angle * Mathf.Deg2Rad) * radius, 0f);
                letterObject.transform.localEulerAngles = new Vector3(0f, 0f, -angle);
                UILabel letter = letterObject.AddComponent<UILabel>();
                letter.fontSize = fontSize;
                letter.text = text[i].ToString();
            }
        }
    }
}
