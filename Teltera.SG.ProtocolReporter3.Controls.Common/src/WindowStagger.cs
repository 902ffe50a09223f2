using System;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
  internal static class WindowStagger
  {
    private const int STAGGER_SIZE = 25;
    private const int TASKBAR_SIZE = 40;

    private const string STAGGER_OFFSET_X = "{0}_STAGGER_OFFSET_X";
    private const string STAGGER_OFFSET_Y = "{0}_STAGGER_OFFSET_Y";
    private const string STAGGER_DIRECTION_X = "{0}_STAGGER_DIRECTION_X";
    private const string STAGGER_DIRECTION_Y = "{0}_STAGGER_DIRECTION_Y";

    #region Private methods

    private static double GetWindowStaggerValue(string keyFormat, string windowName)
    {
      return SessionDataManager.GetValue<double>(String.Format(keyFormat, windowName ));
    }

    private static void SetWindowStaggerValue(string keyFormat, string windowName, double value)
    {
      SessionDataManager.SetValue(String.Format(keyFormat, windowName ), value);
    }

    #endregion

    /// <summary>
    /// Reset the stagger info for the next time it is used
    /// </summary>
    public static void ResetStagger(string key)
    {
      SetWindowStaggerValue(STAGGER_OFFSET_X, key, 0);
      SetWindowStaggerValue(STAGGER_OFFSET_Y, key, 0);
    }

    /// <summary>
    /// Tries to apply the window stagger to the given window
    /// </summary>
    /// <param name="window"></param>
    public static void ApplyStagger(string key, Window window)
    {
      double offsetX = GetWindowStaggerValue(STAGGER_OFFSET_X, key);
      double offsetY = GetWindowStaggerValue(STAGGER_OFFSET_Y, key);

      int dirX = Math.Sign(GetWindowStaggerValue(STAGGER_DIRECTION_X, key));
      int dirY = Math.Sign(GetWindowStaggerValue(STAGGER_DIRECTION_Y, key));

      // Defaults
      if (dirX == 0) dirX = 1;
      if (dirY == 0) dirY = 1;

      offsetX += dirX*STAGGER_SIZE;
      offsetY += dirY*STAGGER_SIZE;

      window.Left += offsetX;
      window.Top += offsetY;

      // Check that the window placement is valid
      // If we have staggered too many, reverse the direction that we are staggering by

      // Check on the bottom edge
      if (dirY > 0 && (window.Top + window.Height) > (SystemParameters.VirtualScreenHeight - TASKBAR_SIZE))
      {
        // Move the window potentially off by the amount that it got cut off.
        offsetY -= ((window.Top + window.Height) - (SystemParameters.VirtualScreenHeight - TASKBAR_SIZE));

        window.Top = SystemParameters.VirtualScreenHeight - TASKBAR_SIZE - window.Height;

        // Reverse direction now so that we don't go off again
        dirY = -1;
      }
      // Check on the top edge
      else if (dirY < 0 && window.Top < 0)
      {
        // Move window potentially off screen by the amount that it got cut off
        offsetY += window.Top;

        window.Top = 0;

        // Reverse direction so that we don't go off screen again
        dirY = 1;
      }

      // Check on right edge
      if (dirX > 0 && (window.Left + window.Width) > SystemParameters.VirtualScreenWidth)
      {
        // Move the window offscreen by the amount that it got cut off
        offsetX -= (window.Left + window.Width) - SystemParameters.VirtualScreenWidth;

        window.Left = SystemParameters.VirtualScreenWidth - window.Width;

        // Reverse direction so that we don't go off screen again
        dirX = -1;
      }
      // Check on left edge
      else if (dirX < 0 && window.Left < 0)
      {
        offsetX += window.Left;

        window.Left = 0;
        dirX = 1;
      }


      SetWindowStaggerValue(STAGGER_OFFSET_X, key, offsetX);
      SetWindowStaggerValue(STAGGER_OFFSET_Y, key, offsetY);
      SetWindowStaggerValue(STAGGER_DIRECTION_X, key, dirX);
      SetWindowStaggerValue(STAGGER_DIRECTION_Y, key, dirY);
    }
  }
}
