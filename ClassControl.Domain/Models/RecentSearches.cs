/*
 * Wraps a list of search strings, starting empty rather than null.
 */
using System.Collections.Generic;

namespace ClassControl.Domain.Models
{
    public class RecentSearches
    {
        public List<string> SearchItems { get; set; } = new List<string>();
    }
}
