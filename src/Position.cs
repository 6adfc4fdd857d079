/*
 * Describes where one visible signature goes on a page: a lower-left corner (FromLeft,
 * FromBottom), a Width and Height, a page number and an alignment preset. Setting Align runs
 * SetPositions, which overwrites only the two corner coordinates with fixed values from a
 * three-by-three grid. As a result, a FromLeft or FromBottom set before Align is lost, while one
 * set after it sticks. The attributes give each property a description and a category for display
 * in a property grid.
 */
using System.Drawing;

namespace Jalsano.DigitalSignature
{
    public class Position
    {
        #region Member Variables and Properties

        /// <summary>
        /// Sign adds OffSetFromLeft to this value to get the left edge of the signature rectangle.
        /// </summary>
        private int fromLeft = 0;
        [System.ComponentModel.Description("Starting pixel of signature from left margin of the page."), System.ComponentModel.Category("Position")]
        public int FromLeft
        {
            get { return fromLeft; }
            set { fromLeft = value; }
        }

        private int fromBottom = 0;
        [System.ComponentModel.Description("Starting pixel of signature from bottom margin of the page."), System.ComponentModel.Category("Position")]
        public int FromBottom
        {
            get { return fromBottom; }
            set { fromBottom = value; }
        }

        /// <summary>
        /// Besides being the rectangle height, this is where AlignSignature starts its text: the
        /// signer name is drawn at Height minus 20.
        /// </summary>
        private int height = 0;
        [System.ComponentModel.Description("Height of the signature in pixels."), System.ComponentModel.Category("Size")]
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        private int width = 0;
        [System.ComponentModel.Description("Width of the signature in pixels."), System.ComponentModel.Category("Size")]
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        private int pageNo = 0;
        [System.ComponentModel.Description("Page on which the signature has to be placed."), System.ComponentModel.Category("Page")]
        public int PageNo
        {
            get { return pageNo; }
            set { pageNo = value; }
        }

        /// <summary>
        /// Starts at 0, which matches none of the nine ContentAlignment cases in SetPositions, so
        /// until Align is assigned the corner keeps whatever FromLeft and FromBottom hold.
        /// </summary>
        ContentAlignment align = 0;
        [System.ComponentModel.Description("Select the position for the signature to be placed"), System.ComponentModel.Category("Position")]
        public ContentAlignment Align
        {
            get { return align; }
            set 
            {
                // The field must be stored before SetPositions runs, because SetPositions switches
                // on the field and not on the incoming value.
                align = value;
                SetPositions();
            }
        }

        /// <summary>
        /// Columns are Left 50, Center 225 and Right 400; rows are Bottom 25, Middle 400 and Top
        /// 725. For example, MiddleRight gives FromLeft 400 and FromBottom 400. Width, Height and
        /// PageNo are not touched, and a value matching no case leaves both coordinates as they
        /// were.
        /// </summary>
        public void SetPositions()
        {
            switch (align)
            {
                case ContentAlignment.BottomCenter:
                    fromBottom = 25;
                    fromLeft = 225;
                    break;
                case ContentAlignment.BottomLeft:
                    fromBottom = 25;
                    fromLeft = 50;
                    break;
                case ContentAlignment.BottomRight:
                    fromBottom = 25;
                    fromLeft = 400;
                    break;
                case ContentAlignment.MiddleCenter:
                    fromBottom = 400;
                    fromLeft = 225;
                    break;
                case ContentAlignment.MiddleLeft:
                    fromBottom = 400;
                    fromLeft = 50;
                    break;
                case ContentAlignment.MiddleRight:
                    fromBottom = 400;
                    fromLeft = 400;
                    break;
                case ContentAlignment.TopCenter:
                    fromBottom = 725;
                    fromLeft = 225;
                    break;
                case ContentAlignment.TopLeft:
                    fromBottom = 725;
                    fromLeft = 50;
                    break;
                case ContentAlignment.TopRight:
                    fromBottom = 725;
                    fromLeft = 400;
                    break;
            }
        }
        #endregion Member Variables and Properties
    }
}
