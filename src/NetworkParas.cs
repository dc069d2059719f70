/*
 * Wraps a TotalJSON object as a message payload, built empty, from an existing object, from JSON
 * text or from positional arguments, and written back to text by GetStr.
 */
using Leguar.TotalJSON;

[System.Serializable]
public class NetworkParas
{
    public JSON data;

    public NetworkParas() {}

    public NetworkParas(JSON j)
    {
        this.data = j;
    }

    public NetworkParas(string json)
    {
        data = JSON.ParseString(json);
    }

    public NetworkParas(params object[] p)
    {
        data = new JSON();
        // Arguments are stored in order under the keys "0", "1" and so on, so new NetworkParas(a,
        // b) yields {"0": a, "1": b}.
        for(int i = 0; i < p.Length; i++)
        {
            data.Add(i.ToString(), p[i]);
        }
    }

    public string GetStr()
    {
        return data.CreateString();
    }
}
