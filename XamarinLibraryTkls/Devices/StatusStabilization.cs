namespace XamarinLibraryTkls.Devices
{
   /// <summary>
   /// The level stabilization a level sensor advertises.
   /// </summary>
   public enum StatusStabilization
   {
      /// <summary>The sensor does not stabilize its level.</summary>
      OfStabilization,
      /// <summary>The level is stabilized.</summary>
      OnStabilization,
      /// <summary>The level is not stabilized yet.</summary>
      NoStabilization
   }
}
