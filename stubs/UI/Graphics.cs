// Stand-in for UnityEngine.UI's graphics: Graphic, Image, Text (no drawing, only their values).
namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        /// <summary>Never null: setting null stores an empty string, as Unity does.</summary>
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
