using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace melvania.lib.Layers {
/// <summary>
/// Wraps a Bitmap for IRGB. Images returned to callers are new Bitmaps owned by the caller.
/// </summary>
public class RGBBitmap: IRGB {
  Bitmap m_bmp;
  int IRGB.NX {
    get { return m_bmp.Width; }}
  int IRGB.NY {
    get { return m_bmp.Height; }}

  public RGBBitmap (Bitmap bmp) {
    m_bmp = bmp;
    }
  Bitmap  IRGB.GetImage() {
    return new Bitmap (m_bmp);
    }
  Color IRGB.GetColor (int x, int y) {
    return m_bmp.GetPixel (x, y);
    }
  /// <summary>
  /// rec_dst is in zoomed (destination) pixels. Its source area is rec_dst divided by zoom; for
  /// example, X=100 with zoom 2.5 gives source X=40.
  /// </summary>
  Bitmap IRGB.GetImage (Rectangle rec_dst, double zoom) {
    try {
      Bitmap res;
      int iz = (int) Math.Floor (zoom);  //times
      // Fractional or shrinking zoom uses GDI+ resampling; integer zoom uses a pixel-replicating
      // copy.
      if (zoom < 1 || zoom != iz) {      //if zoom<1 or fractional (non-integer) zoom>=1 then use DrawImage  
        res = new Bitmap (rec_dst.Width, rec_dst.Height, PixelFormat.Format32bppArgb);
        Graphics graph = Graphics.FromImage (res);
        graph.DrawImage (m_bmp, new Rectangle (0, 0, rec_dst.Width, rec_dst.Height),
               (int) Math.Round (rec_dst.X / zoom), (int) Math.Round (rec_dst.Y / zoom), (int) Math.Round (rec_dst.Width / zoom), (int) Math.Round ((double) rec_dst.Height / zoom),
               GraphicsUnit.Pixel);
        graph.Dispose();
        }
      else {  //if integral  then use ZoomBmp
        // Zoom 1 over the whole image needs no scaling, so it returns a plain copy.
        if (zoom == 1 && rec_dst.X == 0 && rec_dst.Y == 0 && rec_dst.Width == m_bmp.Width && rec_dst.Height == m_bmp.Height) {
          return new Bitmap (m_bmp);
          }
        res = ZoomBmp (iz, rec_dst);  //actual bitmap to bitmap with copying 
        }
      return res;
      }
    catch(Exception e) {
      Gen.LogWin.Default.Log.WriteLine ("Error in IRGB.GetImage: width={0}, height={1}, zoom={2}", rec_dst.Width, rec_dst.Height, zoom);
      throw e;
      }
    }
  /// <summary>
  /// Nearest-neighbour enlargement: a destination pixel (i,j) takes the source pixel ((i+X)/times,
  /// (j+Y)/times). For example, with times=3, destination pixels 0..2 all read source pixel 0.
  /// </summary>
  unsafe Bitmap ZoomBmp (int times, Rectangle rec_dst) {
    int x0=rec_dst.X/times, y0=rec_dst.Y/times; 
    int nx_src = m_bmp.Width, ny_src = m_bmp.Height;               //original bitmap
    int nx_dst = rec_dst.Width, ny_dst = rec_dst.Height;           //part of the bitmap
    // Both locks use 32bpp ARGB, so each pixel can be copied as one int whatever the stored format
    // is.
    PixelFormat px = PixelFormat.Format32bppArgb;              // Each pixel is 4 bytes
    Bitmap bmp = new Bitmap (nx_dst, ny_dst, px);
    BitmapData bmpDataSrc = m_bmp.LockBits (           //LockBits - For speedy access to the pixel data
      new Rectangle (0, 0, nx_src, ny_src), ImageLockMode.ReadOnly, px);
    BitmapData bmpDataDst  = bmp.LockBits (            //LockBits - For speedy access to the pixel data
      new Rectangle (0, 0, nx_dst, ny_dst), ImageLockMode.WriteOnly, px);
    int stride_src = bmpDataSrc.Stride;
    int stride_dst = bmpDataDst.Stride;
    byte* row_src = (byte*) (void*) bmpDataSrc.Scan0;
    byte* row_dst = (byte*) (void*) bmpDataDst.Scan0;
    for (int j=0; j<ny_dst; j++) {     //over output bitmap rows: 
      int* row_dsti = (int*) (row_dst + j*stride_dst);    //row pointer
      int row = (j + rec_dst.Y) / times;
      // Destination rows and columns past the source edge are left as the new bitmap's initial
      // content.
      if (row < ny_src) {
        row = row * stride_src;
        int* row_srci = (int*) (row_src + row);
        for (int i=0; i<nx_dst; i++) {    //over output bitmap pixels
          int col = (i + rec_dst.X) / times;
          if (col < nx_src) {
            int* col_srci = row_srci + col;
            *row_dsti = *col_srci;
            }  
          // The destination pointer advances even when the source column is out of range, keeping
          // it aligned with i.
          row_dsti ++;     //fast color transfer, no range check when row_src, row_dst are accessed
          } 
        }
      }
    m_bmp.UnlockBits (bmpDataSrc);
    bmp.UnlockBits (bmpDataDst);
    return bmp;
    }//ZoomBmp
  }//class
}//namespace
