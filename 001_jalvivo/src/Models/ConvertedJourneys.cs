/*
 * Two data shapes with no behaviour. P holds two doubles, La and Lo. Pt holds a list of P, two
 * strings, a flag, an Index and a JourneyId. ConvertedJourney holds a list of Pt.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace jalvivo.Models
{
    public class P
    {
        public double La { get; set; }
        public double Lo { get; set; }

    }

    public class Pt
    {
        public List<P> P { get; set; }
        public string C { get; set; }
        public string M { get; set; }
        public bool E { get; set; }
        public int Index { get; set; }
        public string JourneyId { get; set; }
    }

    public class ConvertedJourney
    {
        public List<Pt> Pt { get; set; }
    }
}
