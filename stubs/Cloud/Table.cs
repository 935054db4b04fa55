// Stand-in for the cloud service's storage: one in-memory table of a resource, with an ETag per row.
using System;
using System.Collections.Generic;
using System.Linq;
using Noah.Cloud.Common.Public.Model;

namespace Noah.Cloud.App.ApiClient
{
    internal sealed class Table<T> where T : class
    {
        private readonly List<T> rows = new List<T>();
        private readonly Dictionary<T, string> etags = new Dictionary<T, string>();
        private readonly object gate = new object();
        private int lastId;
        private int version;

        /// <summary>The next legacy id of this table (1, 2, ...).</summary>
        public int NextId()
        {
            lock (gate) return ++lastId;
        }

        /// <summary>Takes note of a legacy id given by the caller, so NextId never hands it out again.</summary>
        public void UseId(int id)
        {
            lock (gate) lastId = Math.Max(lastId, id);
        }

        public T Add(T row)
        {
            lock (gate)
            {
                rows.Add(row);
                etags[row] = "\"" + (++version) + "\"";
            }
            return row;
        }

        public T Find(Func<T, bool> match)
        {
            lock (gate) return rows.FirstOrDefault(match);
        }

        public List<T> Where(Func<T, bool> match)
        {
            lock (gate) return rows.Where(match).ToList();
        }

        public List<T> All()
        {
            lock (gate) return rows.ToList();
        }

        public int Count(Func<T, bool> match)
        {
            lock (gate) return rows.Count(match);
        }

        /// <summary>Puts the row in place of the first one that matches; false when none matches.</summary>
        public bool Replace(Func<T, bool> match, T row)
        {
            lock (gate)
            {
                int i = rows.FindIndex(r => match(r));
                if (i < 0)
                    return false;
                etags.Remove(rows[i]);
                rows[i] = row;
                etags[row] = "\"" + (++version) + "\"";
                return true;
            }
        }

        /// <summary>Marks a row changed in place: it gets a new ETag.</summary>
        public void Touch(T row)
        {
            lock (gate)
                if (etags.ContainsKey(row))
                    etags[row] = "\"" + (++version) + "\"";
        }

        public int Remove(Func<T, bool> match)
        {
            lock (gate)
            {
                var gone = rows.Where(match).ToList();
                foreach (var r in gone)
                {
                    rows.Remove(r);
                    etags.Remove(r);
                }
                return gone.Count;
            }
        }

        /// <summary>The quoted ETag of a stored row, null for a row that is not stored.</summary>
        public string ETag(T row)
        {
            lock (gate) return row != null && etags.TryGetValue(row, out var e) ? e : null;
        }

        /// <summary>One page of the given items, skip and take as the API takes them.</summary>
        public static TPage Page<TPage>(IEnumerable<T> items, int skip, int take) where TPage : PagedCollection<T>, new()
        {
            var all = items.ToList();
            return new TPage
            {
                Data = all.Skip(skip).Take(take).ToList(),
                TotalCount = all.Count,
                TotalPages = take <= 0 ? 0 : (int)((all.Count + (long)take - 1) / take),
                Page = new ReadModel.Page(skip, take)
            };
        }
    }
}
