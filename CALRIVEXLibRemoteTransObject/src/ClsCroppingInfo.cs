/*
 * Builds default rectangles for dividing an image of a given size, in five modes. Each of the four
 * five-way modes (5A to 5D) has a main region ID0 covering two thirds of the width and height,
 * five one-third cells ID1 to ID5, and a crop box for each of ID1 to ID5. The Crop1 mode gets a
 * one-third cell, a two-thirds-wide full-height region and one crop box. CroppingInfoInitialize
 * builds each layout rectangle through CroppingInfoInitialize_Layout before the matching crop box
 * through CroppingInfoInitialize_CropArea, because a crop box takes its height from its layout
 * cell's aspect ratio. CropFlag and CropMode are stored settings that are not read here, while
 * defaultWidth feeds every crop box size.
 */
using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    [Serializable]
    public class ClsCroppingInfo
    {


        /// <summary>
        /// Numbering starts at 1, which matches the initial value of _CropMode. The enum is the
        /// mode argument that both initialize helpers branch on.
        /// </summary>
        public enum CropModeType : int
        {
            //5A
            Crop5A = 1,
            //5B
            Crop5B = 2,
            //5C
            Crop5C = 3,
            //5D
            Crop5D = 4,
            //Crop1
            Crop1 = 5,
        };

        private bool _CropFlag;
        /// <summary>
        /// Holds a CropModeType value as a raw int; the initial 1 equals Crop5A.
        /// </summary>
        private int _CropMode = 1;
        /// <summary>
        /// Requested crop box width, in the same units as the image width, that
        /// CroppingInfoInitialize passes to CroppingInfoInitialize_CropArea, where it is capped at
        /// a third of the image width.
        /// </summary>
        private int _defaultWidth = 400;

        public bool CropFlag { get { return _CropFlag; } set { _CropFlag = value; } }

        public int CropMode { get { return _CropMode; } set { _CropMode = value; } }

        public int defaultWidth { get { return _defaultWidth; } set { _defaultWidth = value; } }

        //Layout Info - 5A Type
        public ClsCroppingBaseInfo Layout5A_ID0 { get; set; }
        public ClsCroppingBaseInfo Layout5A_ID1 { get; set; }
        public ClsCroppingBaseInfo Layout5A_ID2 { get; set; }
        public ClsCroppingBaseInfo Layout5A_ID3 { get; set; }
        public ClsCroppingBaseInfo Layout5A_ID4 { get; set; }
        public ClsCroppingBaseInfo Layout5A_ID5 { get; set; }

        //Crop Info - 5A Type
        //CropInfo를 ID1에서 ID5까지 사용
        public ClsCroppingBaseInfo Crop5A_ID1 { get; set; }
        public ClsCroppingBaseInfo Crop5A_ID2 { get; set; }
        public ClsCroppingBaseInfo Crop5A_ID3 { get; set; }
        public ClsCroppingBaseInfo Crop5A_ID4 { get; set; }
        public ClsCroppingBaseInfo Crop5A_ID5 { get; set; }


        //Layout Info - 5B Type
        public ClsCroppingBaseInfo Layout5B_ID0 { get; set; }
        public ClsCroppingBaseInfo Layout5B_ID1 { get; set; }
        public ClsCroppingBaseInfo Layout5B_ID2 { get; set; }
        public ClsCroppingBaseInfo Layout5B_ID3 { get; set; }
        public ClsCroppingBaseInfo Layout5B_ID4 { get; set; }
        public ClsCroppingBaseInfo Layout5B_ID5 { get; set; }

        //Crop Info - 5B Type
        //CropInfo를 ID1에서 ID5까지 사용
        public ClsCroppingBaseInfo Crop5B_ID1 { get; set; }
        public ClsCroppingBaseInfo Crop5B_ID2 { get; set; }
        public ClsCroppingBaseInfo Crop5B_ID3 { get; set; }
        public ClsCroppingBaseInfo Crop5B_ID4 { get; set; }
        public ClsCroppingBaseInfo Crop5B_ID5 { get; set; }
        

        //Layout Info - 5C Type
        public ClsCroppingBaseInfo Layout5C_ID0 { get; set; }
        public ClsCroppingBaseInfo Layout5C_ID1 { get; set; }
        public ClsCroppingBaseInfo Layout5C_ID2 { get; set; }
        public ClsCroppingBaseInfo Layout5C_ID3 { get; set; }
        public ClsCroppingBaseInfo Layout5C_ID4 { get; set; }
        public ClsCroppingBaseInfo Layout5C_ID5 { get; set; }

        //Crop Info - 5C Type
        //CropInfo를 ID1에서 ID5까지 사용
        public ClsCroppingBaseInfo Crop5C_ID1 { get; set; }
        public ClsCroppingBaseInfo Crop5C_ID2 { get; set; }
        public ClsCroppingBaseInfo Crop5C_ID3 { get; set; }
        public ClsCroppingBaseInfo Crop5C_ID4 { get; set; }
        public ClsCroppingBaseInfo Crop5C_ID5 { get; set; }


        //Layout Info - 5D Type
        public ClsCroppingBaseInfo Layout5D_ID0 { get; set; }
        public ClsCroppingBaseInfo Layout5D_ID1 { get; set; }
        public ClsCroppingBaseInfo Layout5D_ID2 { get; set; }
        public ClsCroppingBaseInfo Layout5D_ID3 { get; set; }
        public ClsCroppingBaseInfo Layout5D_ID4 { get; set; }
        public ClsCroppingBaseInfo Layout5D_ID5 { get; set; }

        //Crop Info - 5D Type
        //CropInfo를 ID1에서 ID5까지 사용
        public ClsCroppingBaseInfo Crop5D_ID1 { get; set; }
        public ClsCroppingBaseInfo Crop5D_ID2 { get; set; }
        public ClsCroppingBaseInfo Crop5D_ID3 { get; set; }
        public ClsCroppingBaseInfo Crop5D_ID4 { get; set; }
        public ClsCroppingBaseInfo Crop5D_ID5 { get; set; }

        //Layout Info - Crop1 Type
        public ClsCroppingBaseInfo Layout1_ID0 { get; set; }
        public ClsCroppingBaseInfo Layout1_ID1 { get; set; }
        public ClsCroppingBaseInfo Layout1_ID2 { get; set; }
        /// <summary>
        /// Layout1_ID2 to Layout1_ID5 and Crop1_ID2 to Crop1_ID5 are not assigned by
        /// CroppingInfoInitialize.
        /// </summary>
        public ClsCroppingBaseInfo Layout1_ID3 { get; set; }
        public ClsCroppingBaseInfo Layout1_ID4 { get; set; }
        public ClsCroppingBaseInfo Layout1_ID5 { get; set; }

        //Crop Info - Crop1 Type
        //CropInfo를 ID1:Crop Position으로 사용
        public ClsCroppingBaseInfo Crop1_ID1 { get; set; }
        public ClsCroppingBaseInfo Crop1_ID2 { get; set; }
        public ClsCroppingBaseInfo Crop1_ID3 { get; set; }
        public ClsCroppingBaseInfo Crop1_ID4 { get; set; }
        public ClsCroppingBaseInfo Crop1_ID5 { get; set; }



        /// <summary>
        /// Replaces every layout and crop property with a new instance sized for an image of iw by
        /// ih. Within each mode, the layout of an ID must be assigned before its crop box, because
        /// CroppingInfoInitialize_CropArea reads that layout's Width and Height; Crop5A_ID1, for
        /// example, takes its aspect from Layout5A_ID1.
        /// </summary>
        public void CroppingInfoInitialize(int iw, int ih)
        {
            //Layout Info 초기화 //5A Type
            Layout5A_ID0 = CroppingInfoInitialize_Layout(CropModeType.Crop5A, 0, new ClsCroppingBaseInfo(), iw, ih);
            Layout5A_ID1 = CroppingInfoInitialize_Layout(CropModeType.Crop5A, 1, new ClsCroppingBaseInfo(), iw, ih);
            Layout5A_ID2 = CroppingInfoInitialize_Layout(CropModeType.Crop5A, 2, new ClsCroppingBaseInfo(), iw, ih);
            Layout5A_ID3 = CroppingInfoInitialize_Layout(CropModeType.Crop5A, 3, new ClsCroppingBaseInfo(), iw, ih);
            Layout5A_ID4 = CroppingInfoInitialize_Layout(CropModeType.Crop5A, 4, new ClsCroppingBaseInfo(), iw, ih);
            Layout5A_ID5 = CroppingInfoInitialize_Layout(CropModeType.Crop5A, 5, new ClsCroppingBaseInfo(), iw, ih);
            

            //CropInfo 초기화 //5A Type
            Crop5A_ID1 = CroppingInfoInitialize_CropArea(CropModeType.Crop5A, 1, new ClsCroppingBaseInfo(), this.Layout5A_ID1, this.defaultWidth, iw, ih);
            Crop5A_ID2 = CroppingInfoInitialize_CropArea(CropModeType.Crop5A, 2, new ClsCroppingBaseInfo(), this.Layout5A_ID2, this.defaultWidth, iw, ih);
            Crop5A_ID3 = CroppingInfoInitialize_CropArea(CropModeType.Crop5A, 3, new ClsCroppingBaseInfo(), this.Layout5A_ID3, this.defaultWidth, iw, ih);
            Crop5A_ID4 = CroppingInfoInitialize_CropArea(CropModeType.Crop5A, 4, new ClsCroppingBaseInfo(), this.Layout5A_ID4, this.defaultWidth, iw, ih);
            Crop5A_ID5 = CroppingInfoInitialize_CropArea(CropModeType.Crop5A, 5, new ClsCroppingBaseInfo(), this.Layout5A_ID5, this.defaultWidth, iw, ih);
            


            //Layout Info 초기화 //5B Type
            Layout5B_ID0 = CroppingInfoInitialize_Layout(CropModeType.Crop5B, 0, new ClsCroppingBaseInfo(), iw, ih);
            Layout5B_ID1 = CroppingInfoInitialize_Layout(CropModeType.Crop5B, 1, new ClsCroppingBaseInfo(), iw, ih);
            Layout5B_ID2 = CroppingInfoInitialize_Layout(CropModeType.Crop5B, 2, new ClsCroppingBaseInfo(), iw, ih);
            Layout5B_ID3 = CroppingInfoInitialize_Layout(CropModeType.Crop5B, 3, new ClsCroppingBaseInfo(), iw, ih);
            Layout5B_ID4 = CroppingInfoInitialize_Layout(CropModeType.Crop5B, 4, new ClsCroppingBaseInfo(), iw, ih);
            Layout5B_ID5 = CroppingInfoInitialize_Layout(CropModeType.Crop5B, 5, new ClsCroppingBaseInfo(), iw, ih);

            //CropInfo 초기화 //5B Type
            Crop5B_ID1 = CroppingInfoInitialize_CropArea(CropModeType.Crop5B, 1, new ClsCroppingBaseInfo(), this.Layout5B_ID1, this.defaultWidth, iw, ih);
            Crop5B_ID2 = CroppingInfoInitialize_CropArea(CropModeType.Crop5B, 2, new ClsCroppingBaseInfo(), this.Layout5B_ID2, this.defaultWidth, iw, ih);
            Crop5B_ID3 = CroppingInfoInitialize_CropArea(CropModeType.Crop5B, 3, new ClsCroppingBaseInfo(), this.Layout5B_ID3, this.defaultWidth, iw, ih);
            Crop5B_ID4 = CroppingInfoInitialize_CropArea(CropModeType.Crop5B, 4, new ClsCroppingBaseInfo(), this.Layout5B_ID4, this.defaultWidth, iw, ih);
            Crop5B_ID5 = CroppingInfoInitialize_CropArea(CropModeType.Crop5B, 5, new ClsCroppingBaseInfo(), this.Layout5B_ID5, this.defaultWidth, iw, ih);


            //Layout Info 초기화 //5C Type
            Layout5C_ID0 = CroppingInfoInitialize_Layout(CropModeType.Crop5C, 0, new ClsCroppingBaseInfo(), iw, ih);
            Layout5C_ID1 = CroppingInfoInitialize_Layout(CropModeType.Crop5C, 1, new ClsCroppingBaseInfo(), iw, ih);
            Layout5C_ID2 = CroppingInfoInitialize_Layout(CropModeType.Crop5C, 2, new ClsCroppingBaseInfo(), iw, ih);
            Layout5C_ID3 = CroppingInfoInitialize_Layout(CropModeType.Crop5C, 3, new ClsCroppingBaseInfo(), iw, ih);
            Layout5C_ID4 = CroppingInfoInitialize_Layout(CropModeType.Crop5C, 4, new ClsCroppingBaseInfo(), iw, ih);
            Layout5C_ID5 = CroppingInfoInitialize_Layout(CropModeType.Crop5C, 5, new ClsCroppingBaseInfo(), iw, ih);
            
            //CropInfo 초기화 //5C Type
            Crop5C_ID1 = CroppingInfoInitialize_CropArea(CropModeType.Crop5C, 1, new ClsCroppingBaseInfo(), this.Layout5C_ID1, this.defaultWidth, iw, ih);
            Crop5C_ID2 = CroppingInfoInitialize_CropArea(CropModeType.Crop5C, 2, new ClsCroppingBaseInfo(), this.Layout5C_ID2, this.defaultWidth, iw, ih);
            Crop5C_ID3 = CroppingInfoInitialize_CropArea(CropModeType.Crop5C, 3, new ClsCroppingBaseInfo(), this.Layout5C_ID3, this.defaultWidth, iw, ih);
            Crop5C_ID4 = CroppingInfoInitialize_CropArea(CropModeType.Crop5C, 4, new ClsCroppingBaseInfo(), this.Layout5C_ID4, this.defaultWidth, iw, ih);
            Crop5C_ID5 = CroppingInfoInitialize_CropArea(CropModeType.Crop5C, 5, new ClsCroppingBaseInfo(), this.Layout5C_ID5, this.defaultWidth, iw, ih);

            
            //Layout Info 초기화 //5D Type
            Layout5D_ID0 = CroppingInfoInitialize_Layout(CropModeType.Crop5D, 0, new ClsCroppingBaseInfo(), iw, ih);
            Layout5D_ID1 = CroppingInfoInitialize_Layout(CropModeType.Crop5D, 1, new ClsCroppingBaseInfo(), iw, ih);
            Layout5D_ID2 = CroppingInfoInitialize_Layout(CropModeType.Crop5D, 2, new ClsCroppingBaseInfo(), iw, ih);
            Layout5D_ID3 = CroppingInfoInitialize_Layout(CropModeType.Crop5D, 3, new ClsCroppingBaseInfo(), iw, ih);
            Layout5D_ID4 = CroppingInfoInitialize_Layout(CropModeType.Crop5D, 4, new ClsCroppingBaseInfo(), iw, ih);
            Layout5D_ID5 = CroppingInfoInitialize_Layout(CropModeType.Crop5D, 5, new ClsCroppingBaseInfo(), iw, ih);
            
            //CropInfo 초기화 //5D Type
            Crop5D_ID1 = CroppingInfoInitialize_CropArea(CropModeType.Crop5D, 1, new ClsCroppingBaseInfo(), this.Layout5D_ID1, this.defaultWidth, iw, ih);
            Crop5D_ID2 = CroppingInfoInitialize_CropArea(CropModeType.Crop5D, 2, new ClsCroppingBaseInfo(), this.Layout5D_ID2, this.defaultWidth, iw, ih);
            Crop5D_ID3 = CroppingInfoInitialize_CropArea(CropModeType.Crop5D, 3, new ClsCroppingBaseInfo(), this.Layout5D_ID3, this.defaultWidth, iw, ih);
            Crop5D_ID4 = CroppingInfoInitialize_CropArea(CropModeType.Crop5D, 4, new ClsCroppingBaseInfo(), this.Layout5D_ID4, this.defaultWidth, iw, ih);
            Crop5D_ID5 = CroppingInfoInitialize_CropArea(CropModeType.Crop5D, 5, new ClsCroppingBaseInfo(), this.Layout5D_ID5, this.defaultWidth, iw, ih);

            
            //Layout Info 초기화 //Crop1 Type
            Layout1_ID0 = CroppingInfoInitialize_Layout(CropModeType.Crop1, 0, new ClsCroppingBaseInfo(), iw, ih);
            Layout1_ID1 = CroppingInfoInitialize_Layout(CropModeType.Crop1, 1, new ClsCroppingBaseInfo(), iw, ih);

            //CropInfo 초기화 //Crop1 Type
            Crop1_ID1 = CroppingInfoInitialize_CropArea(CropModeType.Crop1, 1, new ClsCroppingBaseInfo(), this.Layout1_ID1, this.defaultWidth, iw, ih);
        }

        /// <summary>
        /// Fills the given cropInfo with a box defWid wide that has the aspect ratio of layoutInfo,
        /// and centres it on one of five anchor points at the quarter and half marks of the image.
        /// The same object is returned. The layout supplies only the proportions, not the position.
        /// </summary>
        public ClsCroppingBaseInfo CroppingInfoInitialize_CropArea(CropModeType mode, int id, ClsCroppingBaseInfo cropInfo, ClsCroppingBaseInfo layoutInfo, int defWid, int imageWidth, int imageHeight)
        {
            cropInfo.BaseWidth = imageWidth;
            cropInfo.BaseHeight = imageHeight;

            // Caps the width at a third of the image so the box is no wider than a one-third cell;
            // imageWidth 900 cuts a default of 400 down to 300.
            if (defWid > imageWidth / 3) defWid = imageWidth / 3;

            cropInfo.Width = defWid;
            // Height keeps the layout cell's proportions using integer division: 400 * 360 / 640 =
            // 225. A layout Width of 0, which a one-third cell has when the image width is below
            // 3, throws DivideByZeroException.
            cropInfo.Height = defWid * layoutInfo.Height / layoutInfo.Width;
            // Each anchor is the quarter, half or three-quarter mark minus half the box size, so
            // the box is centred on that mark. The values are scaled by 100 so that only the final
            // division truncates. With width 1920 and a box 400 wide, (48000 - 20000) / 100 = 280,
            // then 760 and 1240.
            int quadX1 = (cropInfo.BaseWidth * 100 / 4 - cropInfo.Width * 100 / 2) / 100;
            int quadX2 = (cropInfo.BaseWidth * 2 * 100 / 4 - cropInfo.Width * 100 / 2) / 100;
            int quadX3 = (cropInfo.BaseWidth * 3 * 100 / 4 - cropInfo.Width * 100 / 2) / 100;
            // The vertical marks work the same way: height 1080 and a box 225 high give (27000 -
            // 11250) / 100 = 157, then 427 and 697.
            int quadY1 = (cropInfo.BaseHeight * 100 / 4 - cropInfo.Height * 100 / 2) / 100;
            int quadY2 = (cropInfo.BaseHeight * 2 * 100 / 4 - cropInfo.Height * 100 / 2) / 100;
            int quadY3 = (cropInfo.BaseHeight * 3 * 100 / 4 - cropInfo.Height * 100 / 2) / 100;

            // IDs 1 to 5 follow the same placement in all four five-way modes: upper left, upper
            // right, centre, lower left, lower right, like the five spots on a die.
            if ((mode == CropModeType.Crop5A && id == 1) || (mode == CropModeType.Crop5B && id == 1) || (mode == CropModeType.Crop5C && id == 1) || (mode == CropModeType.Crop5D && id == 1))
            {
                cropInfo.X = quadX1;
                cropInfo.Y = quadY1;
            }
            else if ((mode == CropModeType.Crop5A && id == 2) || (mode == CropModeType.Crop5B && id == 2) || (mode == CropModeType.Crop5C && id == 2) || (mode == CropModeType.Crop5D && id == 2))
            {
                cropInfo.X = quadX3;
                cropInfo.Y = quadY1;
            }
            else if ((mode == CropModeType.Crop5A && id == 3) || (mode == CropModeType.Crop5B && id == 3) || (mode == CropModeType.Crop5C && id == 3) || (mode == CropModeType.Crop5D && id == 3))
            {
                cropInfo.X = quadX2;
                cropInfo.Y = quadY2;
            }
            else if ((mode == CropModeType.Crop5A && id == 4) || (mode == CropModeType.Crop5B && id == 4) || (mode == CropModeType.Crop5C && id == 4) || (mode == CropModeType.Crop5D && id == 4))
            {
                cropInfo.X = quadX1;
                cropInfo.Y = quadY3;
            }
            else if ((mode == CropModeType.Crop5A && id == 5) || (mode == CropModeType.Crop5B && id == 5) || (mode == CropModeType.Crop5C && id == 5) || (mode == CropModeType.Crop5D && id == 5))
            {
                cropInfo.X = quadX3;
                cropInfo.Y = quadY3;
            }
            else if (mode == CropModeType.Crop1 && id == 1)
            {
                // Crop1 centres its single box on the image. Any other combination of mode and id
                // leaves X and Y as they were on the passed object, with only the size and base
                // set.
                cropInfo.X = quadX2;
                cropInfo.Y = quadY2;
            }

            return cropInfo;
        }

        /// <summary>
        /// Assigns one rectangle of a three by three grid over iw by ih to the given object and
        /// returns that object. ID0 is the main region of two by two cells, and IDs 1 to 5 are
        /// single cells placed around it.
        /// </summary>
        public ClsCroppingBaseInfo CroppingInfoInitialize_Layout(CropModeType mode, int id, ClsCroppingBaseInfo info, int iw, int ih)
        {
            info.BaseWidth = iw;
            info.BaseHeight = ih;
            int quadN = 3;
            // The ten values reduce to thirds: X offsets 0, iw/3 and 2iw/3, Y offsets 0, ih/3 and
            // 2ih/3, a cell of iw/3 by ih/3, and a main region of 2iw/3 by 2ih/3. With 1920 by
            // 1080 these come to 640, 1280, 360 and 720.
            int quad_yB_Start1 = (info.BaseWidth / quadN);
            int quad_yB_Start2 = (info.BaseHeight / quadN);
            // Each value is truncated on its own, so with iw 1000 the cell is 333 and the
            // two-thirds offset is 666, and the grid ends at 999, one short of the right edge.
            int quad_yB_Start3 = (info.BaseWidth * 2 / quadN);
            int quad_yB_Start4 = (info.BaseHeight * 2 / quadN);
            int quad_yB_Start5 = (0);
            int quad_yB_Start6 = (info.BaseWidth / quadN);
            int quad_yB_Start7 = (info.BaseWidth * 2 / quadN);
            int quad_yB_Start8 = (0);
            int quad_yB_Start9 = (info.BaseHeight * 2 / quadN);
            int quad_yB_Start10 = (info.BaseHeight / quadN);

            // 5A puts the main region at the top left. Cells run down the right column (IDs 1 to
            // 3), then leftwards along the bottom row (IDs 4 and 5); for 1920 by 1080, ID0 is (0,
            // 0, 1280, 720).
            if (mode == CropModeType.Crop5A && id == 0) //5A Type
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start3;
                info.Height = quad_yB_Start4;
            }
            else if (mode == CropModeType.Crop5A && id == 1)
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5A && id == 2)
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start10;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5A && id == 3)
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5A && id == 4)
            {
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5A && id == 5) //5A Type
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5B && id == 0) //5B Type
            {
                // 5B mirrors 5A: the main region is at the top right, and cells run down the left
                // column, then rightwards along the bottom row.
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start3;
                info.Height = quad_yB_Start4;
            }
            else if (mode == CropModeType.Crop5B && id == 1)
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5B && id == 2)
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start10;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5B && id == 3)
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5B && id == 4)
            {
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5B && id == 5) //5B Type
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5C && id == 0) //5C Type
            {
                // 5C puts the main region at the bottom left. Cells run along the top row from
                // left to right, then down the right column.
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start10;

                info.Width = quad_yB_Start3;
                info.Height = quad_yB_Start4;
            }
            else if (mode == CropModeType.Crop5C && id == 1)
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5C && id == 2)
            {
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5C && id == 3)
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5C && id == 4)
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start10;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5C && id == 5) //5C Type
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5D && id == 0) //5D Type
            {
                // 5D puts the main region at the bottom right. Cells run along the top row (IDs 1
                // to 3), then down the left column (IDs 4 and 5).
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start10;

                info.Width = quad_yB_Start3;
                info.Height = quad_yB_Start4;
            }
            else if (mode == CropModeType.Crop5D && id == 1)
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5D && id == 2)
            {
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5D && id == 3)
            {
                info.X = quad_yB_Start7;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5D && id == 4)
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start10;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop5D && id == 5) //5D Type
            {
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start9;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop1 && id == 0)
            {
                // In Crop1, ID0 is the top-left cell and ID1 is the area to the right of the first
                // column, two thirds wide.
                info.X = quad_yB_Start5;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start1;
                info.Height = quad_yB_Start2;
            }
            else if (mode == CropModeType.Crop1 && id == 1)
            {
                info.X = quad_yB_Start6;
                info.Y = quad_yB_Start8;

                info.Width = quad_yB_Start3;
                // The full base height is used here instead of two thirds, so the Crop1 crop box
                // is taller for its width; with 1920 by 1080, a box 400 wide becomes 400 * 1080 /
                // 1280 = 337 high.
                info.Height = info.BaseHeight;
            }

            // A mode and id pair that matches no branch, such as Crop1 with id 2, returns the
            // object with only BaseWidth and BaseHeight changed.
            return info;


        }
    }
}
