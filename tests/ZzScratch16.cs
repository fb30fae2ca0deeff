using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Realm.Tests
{
    public class ZzScratch16
    {
        readonly ITestOutputHelper o;
        public ZzScratch16(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Scratch()
        {
            var h = QuestTests.Hero();
            foreach (var id in new[] { "hamour", "seedpearl", "khalas", "copper", "ghaf", "mark_wall", "spicepouch" }) { QuestTests.Gather(h, id, 17); o.WriteLine(id + " ok " + Time.time + " hp " + h.Health.current); }
        }
    }
}
