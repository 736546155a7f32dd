using System;
using System.Collections.Generic;
using System.Windows;
using MisaLio.Common.Dto.History;

namespace MisaLio.Client.Trend
{
  class SpotGrid
  {
    /// <summary>
    /// First index is the intensity index
    /// Second index is the X-axis index
    /// Third index is the Y-axis index
    /// </summary>
    private List<ObservationSpot>[,,] _chartGrid = new List<ObservationSpot>[8,16,16];

    /// <summary>
    /// Clears_s chart grid collection
    /// </summary>
    public void Clear2()
    {
      lock (this)
      {
        for (int intenisty = 0; intenisty < 8; intenisty++)
        {
          for (int col = 0; col < 16; col++)
          {
            for (int row = 0; row < 16; row++)
            {
              if (_chartGrid[intenisty, col, row] != null)
              {
                _chartGrid[intenisty, col, row].Clear();
                _chartGrid[intenisty, col, row] = null;
              }
            }
          }
        }

      }
    }

    int _maxGridIndex = 2000;


    /// <summary>
    /// A safe conversion from double value to an integer
    /// (adjusts all invalid input to a valid values)
    /// </summary>
    /// <param name="val">value</param>
    /// <param name="result">conversion result</param>
    /// <returns>
    /// True if a valid value was provided as the input as was succesfully converted.
    /// Otherwise false
    /// </returns>
    private bool TryGetIntIndex(double val, out int result)
    {
      try
      {
        result = (int)val;
      }
      catch (OverflowException)
      {
        result = 1;
        return false;
      }

      if (result <= 0 || result > _maxGridIndex)
      {
        result = 1;
        return false;
      }
      else
        return true;
    }

    /// <summary>
    /// Returns grid cell indexes
    /// based on the 16 bit composite index
    /// </summary>
    /// <param name="intCompIndex">Composite index</param>
    /// <param name="iIndex">Intensity index</param>
    /// <param name="xIndex">X-axis index</param>
    /// <param name="yIndex">Y-axis index</param>
    void GetGridIndex(int intCompIndex, out int iIndex, out int xIndex, out int yIndex)
    {
      yIndex = intCompIndex & 0xf;
      xIndex = (intCompIndex >> 4) & 0xf;
      iIndex = (intCompIndex >> 8) & 0x7;
    }

    /// <summary>
    /// Adds an observation to a proper chart grid cell
    /// </summary>
    /// <param name="spot">Observation spot</param>
    public void AddSpot(ObservationSpot spot)
    {
      // Create an index based on the position on the chart
      int xInd;
      if (!TryGetIntIndex(spot.Position.X, out xInd))
        return;

      int intCompIndex = xInd;
      int intenisty, xIndex, yIndex;
      GetGridIndex(intCompIndex, out intenisty, out xIndex, out yIndex);

      List<ObservationSpot> spots;

      lock (this)
      {
        spots = _chartGrid[intenisty, xIndex, yIndex];
        if (spots == null)
        {
          spots = new List<ObservationSpot>();
          _chartGrid[intenisty, xIndex, yIndex] = spots;
        }

        // Avoid adding duplicate points to the collection (points are considered duplicate if
        // data point id is the same as one of the already collected points)
        foreach (ObservationSpot candidate in spots)
        {
          if (spot.Observation.DataPointId == candidate.Observation.DataPointId)
          {
            // The spot is there, just exit
            return;
          }
        }

        // So far beleive that a new spot is found
        // This is a new observation spot, let's organize a sorted collection
        if (spot.Observation.Status == ObservationStatusCode.Normal)
        {
          bool added = false;
          // we check only good points
          // sort the input into a collection
          for (int i = 0; i < spots.Count; i++)
          {
            // start inserting points before the first
            // dat point spot with normal observation status
            // that is lower than this one, based on
            // a data value
            if (spots[i].Observation.Status == ObservationStatusCode.BadQuality ||
                spots[i].Observation.Value < spot.Observation.Value)
            {
              spots.Insert(i, spot);
              added = true;
              break;
            }
          }

          if (added)
            return;
        }

        // We'll get to this place if either
        // the collection is empty, or all points
        // in the collection are of bad quality,
        // or no higher points are found (spot contains
        // the lowest value in the collection)
        spots.Add(spot);
      }
    }

    /// <summary>
    /// Gets a collection of spots starting from a specified grid cell
    /// </summary>
    /// <param name="index">Composite index identifying a grid cell</param>
    private List<ObservationSpot> GetCoolocatedSpots(int index)
    {
      int iIndex, xIndex, yIndex;
      GetGridIndex(index, out iIndex, out xIndex, out yIndex);

      return _chartGrid[iIndex, xIndex, yIndex];
    }

    /// <summary>
    /// Directional relative offsets for the Observation Spot search
    /// mechanism beginning from a user point cell until the closest spot is found
    /// </summary>
    static int[] _atDist = {
                                       0,
                                       1, -1,
                                       2, -2,
                                       3, -3,
                                       4, -4,
                                       5, -5,
                                       6, -6,
                                       7, -7,
                                       8, -8,
                                       9, -9,
                                       10, -10,
                                       11, -11,
                                       12, -12,
                                       13, -13,
                                       14, -14,
                                       15, -15
                                     };


    public ObservationSpot[] GetNearestSpots(double x, double y, out double chartX)
    {
      int index;
      if (!TryGetIntIndex(x, out index))
      {
        chartX = 0;  // origin x
        return null;
      }

      int dSpot = int.MaxValue;
      List<ObservationSpot> closestSpot = null;
      int closestX = 0;

      lock (this)
      {
        // Try at different directions going outwards until
        // a spot is found
        for (int atDir = 0; atDir < _atDist.Length; atDir++)
        {
          List<ObservationSpot> spot = GetCoolocatedSpots(index + _atDist[atDir]);
          if (spot != null)
          {
            // find the average X of that spot and calculate a distance difference to the closest
            double actSpotx = 0;
            foreach (ObservationSpot existing in spot)
            {
              actSpotx += existing.Position.X;
            }
            int actSpotInx = (int)(actSpotx / spot.Count);

            // Determine the actual spot index by calculating the average index
            int curDelta = Math.Abs(actSpotInx - index);
            if (curDelta < dSpot)
            {
              dSpot = curDelta;
              closestSpot = spot;
              closestX = actSpotInx;
            }
            else if (curDelta > dSpot)
            {
              // going to the next group, just return value
              // for the previously found spot
              chartX = closestX;
              return closestSpot.ToArray();
            }
          }
        }

        if (closestSpot != null)
        {
          chartX = closestX;
          return closestSpot.ToArray();
        }
      }

      // nothing was found
      chartX = 0;
      return null;
    }
  }
}
