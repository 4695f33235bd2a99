/*
 * Draws one text element, described by the attributes of an XML node, onto a Graphics surface at
 * the top/left origin given to the constructor. Draw reads the style, position, size and alignment
 * from the attributes and scales the font size by PrintControl.FontScale.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace RemotePrint
{
    public class Text:PrintElement
    {
        private XmlNode text = null;
        private int Top = 0;
        private int Left = 0;

        public Text(XmlNode Text, int top, int left)
        {
            text = Text;
            Top = top;
            Left = left;
        }

        public override bool Draw(Graphics g)
        { 
            // A node with a showpage attribute is drawn only when PrintControl.Pages equals that
            // value; otherwise Draw returns false without drawing.
            if (text.Attributes["showpage"] != null)
            {
                int showpage = Convert.ToInt16(text.Attributes["showpage"].InnerText); 
                if (showpage != PrintControl.Pages)
                {
                    return false;
                }
            }

            FontStyle fontstyle = FontStyle.Regular;
            // A style flag is added only when its attribute text is exactly "true", and the b, i
            // and u attributes must be present.
            if (text.Attributes["b"].InnerText == "true")
                fontstyle |= FontStyle.Bold;
            if (text.Attributes["i"].InnerText == "true")
                fontstyle |= FontStyle.Italic;
            if (text.Attributes["u"].InnerText == "true")
                fontstyle |= FontStyle.Underline;
            Font font = new Font(text.Attributes["fontname"].InnerText,
                float.Parse(text.Attributes["fontsize"].InnerText) * PrintControl.FontScale, fontstyle);
            Brush brush = new SolidBrush(Color.FromName(text.Attributes["fontcolor"].InnerText));

            // Only x and y are shifted by the origin, while w and h are used as given; for
            // example, x="10" with Left 50 draws at 60.
            float x = float.Parse(text.Attributes["x"].InnerText) + Left;
            float y = float.Parse(text.Attributes["y"].InnerText) + Top;
            float w = float.Parse(text.Attributes["w"].InnerText);
            float h = float.Parse(text.Attributes["h"].InnerText);
            
            StringFormat stringformat = new StringFormat();
            switch (text.Attributes["align"].InnerText)
            {
                case "center":
                    stringformat.Alignment = StringAlignment.Center;
                    break;
                case "right":
                    stringformat.Alignment = StringAlignment.Far;
                    break;
                default:
                    stringformat.Alignment = StringAlignment.Near;
                    break;
            }


            // A zero height draws from a single point with no layout box, so w has no effect in
            // that case.
            if (h != 0)
            {
                RectangleF rect = new RectangleF(x, y, w, h);
                g.DrawString(text.InnerText, font, brush, rect, stringformat);
            }
            else
            {
                g.DrawString(text.InnerText, font, brush, x, y, stringformat);
            }
            // A new font, brush and format are created on every call, so each one is disposed here
            // before returning.
            font.Dispose();
            brush.Dispose();
            stringformat.Dispose();

            return true;
        }
    }
}
