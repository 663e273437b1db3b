/*
 * Turns a Variobend profile file into a BasicProfile by walking its sections in order, adding one
 * edge per BIEGEKANTE section and, from the second edge on, bending-order entries that link each
 * edge to the one before it. Any other import type, a profile whose ProfileType is not
 * BendingProfile, or any exception while reading or converting gives null.
 */
namespace Seltevik.Core.Data.Import
{
    public static class ProfileImporter
    {
        /// <summary> Import a simple container in which the bending order is rows of the container </summary>
        /// <param name="fileName">The name of the file.</param>
        public static BasicProfile ImportBasicProfile(string fileName, ProfileImportType profileType)
        {
            if (profileType == ProfileImportType.Variobend)
            {
                try
                {
                    Variobend.Profil profile = Variobend.Profil.Deserialize(fileName);
                    if (profile.ProfileType == Variobend.ProfileType.BendingProfile)
                    {
                        BasicProfile sourceProfile = new BasicProfile();
                        for (int i = 0; i < profile.Count; ++i)
                        {
                            // Only BIEGEKANTE sections become edges and all other section types
                            // are skipped, so edge indices in sourceProfile count bend edges, not
                            // sections.
                            if (profile[i].Typ == Variobend.ProfilAbschnittArt.BIEGEKANTE)
                            {
                                Variobend.ProfilKante edge = (Variobend.ProfilKante)profile[i];
                                // The back gauge value is Positions[0] of the edge's BackGauge; an
                                // empty list throws, and the catch below then returns null.
                                sourceProfile.AddEdge(edge.BackGauge.Positions[0], edge.Winkel, (uint)edge.Biegereihenfolge1);
                                int n = sourceProfile.NumberOfEdges - 1;
                                // n is the index of the edge just added. The first edge (n = 0)
                                // gets no bending order, and neither does an edge whose
                                // Biegereihenfolge1 is zero or less.
                                if (n > 0 && edge.Biegereihenfolge1 > 0)
                                {
                                    // When the two orders differ, the same edge pair gets two
                                    // entries. For example, Winkel -90 with orders 2 and 5 adds
                                    // order 2 at 135 * -1 = -135 and order 5 at -90.
                                    if (edge.Biegereihenfolge1 != edge.Biegereihenfolge2)
                                    {
                                        sourceProfile.AddBendingOrder((uint)edge.Biegereihenfolge1, (n - 1), n, 135 * Math.Sign(edge.Winkel));
                                        sourceProfile.AddBendingOrder((uint)edge.Biegereihenfolge2, (n - 1), n, edge.Winkel);
                                    }
                                    else
                                    {
                                        sourceProfile.AddBendingOrder((uint)edge.Biegereihenfolge1, (n - 1), n, edge.Winkel);
                                    }
                                }
                            }
                        }
                        return sourceProfile;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }
    }
}
