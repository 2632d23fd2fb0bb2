/*
 * Plain mutable record: every field is public and unvalidated, so unset strings stay null and
 * unset dimensions stay zero.
 */
using System;

namespace RenvaLix
{
    internal sealed class Section
    {
        public string Library;
        public string Type;
        public string Kind;
        public string Size;
        public string Description;
        public string Standard;
        public double B;
        public double H;
        public double T;
        public double Ro;
        public double Ri;
    }
}
