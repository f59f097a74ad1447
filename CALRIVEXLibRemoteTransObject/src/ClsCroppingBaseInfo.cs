/*
 * Holds one rectangle (X, Y, Width, Height) measured inside a reference frame of BaseWidth by
 * BaseHeight, and converts it to and from two text forms. GetString and SetString use a comma list
 * of all six integers in a fixed order. GetLayoutString and SetLayoutString use a coarse 18 by 18
 * grid, where a cell is named by a column letter A to R followed by a row number 0 to 17. Passing
 * a rectangle through the grid form snaps it to whole cells, so a round trip can change X, Y,
 * Width and Height.
 */
using System;
using System.Diagnostics;

namespace CALRIVEX.Lib.RemoteTransObject
{
    [Serializable]
    public class ClsCroppingBaseInfo
    {
        //X(position)
        public int X { get; set; }

        //Y(position)
        public int Y { get; set; }

        //Width(size)
        public int Width { get; set; }

        //Height(size);
        public int Height { get; set; }

        //Base Width Size(size)
        public int BaseWidth { get; set; }

        //Base Height Size(size)
        public int BaseHeight { get; set; }

        //X,Y,Wid,Hei,BaseW,BaseH
        public string GetString()
        {
            // Fields are appended in the order X, Y, Width, Height, BaseWidth, BaseHeight, which
            // is the order SetString reads them back; a 100 by 50 box at (10, 20) in a 1920 by
            // 1080 frame gives "10,20,100,50,1920,1080".
            string resultStr = "";

            resultStr += X;
            resultStr += ",";
            resultStr += Y;
            resultStr += ",";
            resultStr += Width;
            resultStr += ",";
            resultStr += Height;
            resultStr += ",";
            resultStr += BaseWidth;
            resultStr += ",";
            resultStr += BaseHeight;

            return resultStr;
        }

        public void SetString(string str)
        {
            // Fields are taken by position. A string with fewer than six parts updates only the
            // leading properties, and parts after the sixth are ignored.
            string[] tempArrary = str.Split(',');
            if (tempArrary.Length > 0)
            {
                // Each field is parsed in its own try block, so a bad entry is only traced and
                // that property keeps its previous value while later fields are still read; "1,,3"
                // sets X to 1 and Width to 3 and leaves Y unchanged.
                try
                {
                    this.X = Convert.ToInt32(tempArrary[0]);
                }
                catch (Exception e) { Trace.WriteLine(e.ToString()); }
            }
            if (tempArrary.Length > 1)
            {
                try
                {
                    this.Y = Convert.ToInt32(tempArrary[1]);
                }
                catch (Exception e) { Trace.WriteLine(e.ToString()); }
            }
            if (tempArrary.Length > 2)
            {
                try
                {
                    this.Width = Convert.ToInt32(tempArrary[2]);
                }
                catch (Exception e) { Trace.WriteLine(e.ToString()); }
            }
            if (tempArrary.Length > 3)
            {
                try
                {
                    this.Height = Convert.ToInt32(tempArrary[3]);
                }
                catch (Exception e) { Trace.WriteLine(e.ToString()); }
            }
            if (tempArrary.Length > 4)
            {
                try
                {
                    this.BaseWidth = Convert.ToInt32(tempArrary[4]);
                }
                catch (Exception e) { Trace.WriteLine(e.ToString()); }
            }
            if (tempArrary.Length > 5)
            {
                try
                {
                    this.BaseHeight = Convert.ToInt32(tempArrary[5]);
                }
                catch (Exception e) { Trace.WriteLine(e.ToString()); }
            }
        }



        public string GetLayoutString()
        {
            string resultStr = "";
            // The two label tables cut the frame into 18 equal strips each way. SetLayoutString
            // uses the same tables, so they must stay identical in both methods.
            string[] x_array = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R" };
            string[] y_array = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15", "16", "17" };
            int xS, yS, xE, yE;
            // If no strip matches, as when X lies past the frame or BaseWidth is 0, the index
            // stays 0 and the label falls back to "A" or "0".
            xS = 0; yS = 0; xE = 0; yE = 0;
            // The start cell is the first strip whose right boundary BaseWidth*i/18 (integer
            // division) lies beyond X; with BaseWidth 1800 the strips are 100 wide, so X 250 first
            // passes at i 3 and gives index 2, "C".
            for (int i = 1; i <= x_array.Length; i++)
            {
                if (this.X < (this.BaseWidth * i / x_array.Length))
                {
                    xS = i - 1;
                    break;
                }
            }
            for (int i = 1; i <= y_array.Length; i++)
            {
                if (this.Y < (this.BaseHeight * i / y_array.Length))
                {
                    yS = i - 1;
                    break;
                }
            }
            // The end cell tests the right edge X+Width with <=, so an edge exactly on a boundary
            // stays in the left strip; continuing the example, Width 300 gives edge 550, first
            // reached at i 6, so index 5, "F".
            for (int i = 1; i <= x_array.Length; i++)
            {
                if ((this.X + this.Width) <= (this.BaseWidth * i / x_array.Length))
                {
                    xE = i - 1;
                    break;
                }
            }
            for (int i = 1; i <= y_array.Length; i++)
            {
                if ((this.Y + this.Height) <= (this.BaseHeight * i / y_array.Length))
                {
                    yE = i - 1;
                    break;
                }
            }
            // The result is the start cell, a comma, then the end cell, as in "C2,F5"; a two-digit
            // row gives a label such as "C12".
            resultStr += x_array[xS];
            resultStr += y_array[yS];
            resultStr += ",";
            resultStr += x_array[xE];
            resultStr += y_array[yE];

            return resultStr;
        }

        /// <summary>
        /// Inverse of GetLayoutString: takes the base size from the arguments and rebuilds the
        /// rectangle so it covers whole grid cells from the start cell to the end cell inclusive.
        /// </summary>
        public void SetLayoutString(string str, int baseW, int baseH)
        {
            string[] x_array = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R"};
            string[] y_array = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15", "16", "17"};
            string[] str1 = str.Split(',');
            string tempXS, tempYS, tempXE, tempYE;

            tempXS = String.Empty; tempYS = String.Empty; tempXE = String.Empty; tempYE = String.Empty;

            // Each part splits into its first character as the column and the rest as the row, so
            // "C12" becomes "C" and "12". Parts shorter than two characters, or a string with no
            // comma, leave the labels empty.
            if (str1.Length >= 2)
            {
                if (str1[0].Length >= 2)
                {
                    tempXS = str1[0].Substring(0, 1);
                    tempYS = str1[0].Substring(1);
                }
                if (str1[1].Length >= 2)
                {
                    tempXE = str1[1].Substring(0, 1);
                    tempYE = str1[1].Substring(1);
                }
            }

            this.BaseWidth = baseW;
            this.BaseHeight = baseH;

            int tempI = 0;
            try
            {
                tempI = Array.IndexOf(x_array, tempXS);
                // A label not found in the table, including an empty one or a lowercase letter,
                // counts as index 0, the first column or row.
                if (tempI < 0) tempI = 0; //default
                this.X = tempI * baseW / x_array.Length;
            }
            catch (Exception e) 
            {
                Trace.WriteLine(e.ToString());
            }
            try
            {
                tempI = Array.IndexOf(y_array, tempYS);
                if (tempI < 0) tempI = 0; //default
                this.Y = tempI * baseH / y_array.Length;
            }
            catch (Exception e) 
            {
                Trace.WriteLine(e.ToString());
            }

            try
            {
                tempI = Array.IndexOf(x_array, tempXE);
                if (tempI < 0) tempI = 0; //default
                // Width is the right edge of the end column, (index+1)*baseW/18, minus X, so X
                // must be set before this step; with baseW 1800, start column "C" and end column
                // "F" give X 200 and Width 600 - 200 = 400.
                this.Width = (tempI + 1) * baseW / x_array.Length;
                this.Width -= this.X;
            }
            catch (Exception e) 
            {
                Trace.WriteLine(e.ToString());
            }
            try
            {
                tempI = Array.IndexOf(y_array, tempYE);
                if (tempI < 0) tempI = 0; //default
                this.Height = (tempI + 1) * baseH / y_array.Length;
                this.Height -= this.Y;
            }
            catch (Exception e) 
            {
                Trace.WriteLine(e.ToString());
            }
        }

    }
}
