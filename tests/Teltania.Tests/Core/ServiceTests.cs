/*
 * Tests the service locator, the clock and the exception messages. Services.Create finds the
 * implementation of an interface through the ImplementContract attribute, here on a type in the
 * test assembly. Its creation mode decides whether repeated requests share one instance. Exception
 * text comes from the exception's own fields and from the static ExceptionBase.LanguageId.
 */
using System;
using System.Threading;
using Teltania.Exceptions;
using Xunit;

namespace Teltania.Tests.Core
{
    public interface ITestContract { }

    /// <summary>
    /// NewOnEachRequest makes each Create call build a fresh instance, which the second test
    /// asserts.
    /// </summary>
    [ImplementContract(ContractType = typeof(ITestContract), CreationMode = ServiceCreationMode.NewOnEachRequest)]
    internal class TestContractService : ITestContract { }

    public class ServiceTests
    {
        [Fact]
        public void Services_CreateClockGivesThePerformanceClock()
        {
            IClock clock = Services.Create<IClock>();

            Assert.Equal("PerformanceClock", clock.GetType().Name);
            // A second request returns the same clock instance.
            Assert.Same(clock, Services.Create<IClock>());
        }

        [Fact]
        public void Services_FindsOtherAssembliesAndCreatesNewOnEachRequest()
        {
            ITestContract first = Services.Create<ITestContract>();

            Assert.IsType<TestContractService>(first);
            Assert.NotSame(first, Services.Create<ITestContract>());
            // An interface with no implementation gives null instead of throwing.
            Assert.Null(Services.Create<IDisposable>());
        }

        [Fact]
        public void Clock_NowIsNearSystemTimeAndTicksAdvance()
        {
            Assert.InRange((Clock.Now - DateTime.Now).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(1));
            long before = Clock.Ticks;
            Thread.Sleep(20);
            long elapsed = Clock.Ticks - before;

            // The bounds are wide, so a late wake-up from Sleep still passes.
            Assert.InRange(elapsed, 15000000L, 5000000000L);
        }

        [Fact]
        public void ExceptionBase_MessageFromTextDescription()
        {
            var error = Assert.Throws<DuplicateKeyException>(() => DuplicateKeyException.Publish("k1"));
            // The message is built from the key passed to Publish.
            Assert.Equal("The key k1 already exists", error.Message);

            var unexpected = new Teltania.Net.UnexpectedTypeException { Target = "t", ExpectedType = typeof(int), ActualType = typeof(string) };
            Assert.Equal("t expects type of System.Int32, but type System.String was given", unexpected.Message);

            // LanguageId is static, so finally resets it to keep other tests on the default text.
            ExceptionBase.LanguageId = "vn";
            try
            {
                Assert.Equal("Lỗi socket: ConnectionReset", new Teltania.Net.Sockets.SocketErrorException(System.Net.Sockets.SocketError.ConnectionReset).Message);
                // A language without its own text falls back to the default text.
                Assert.Equal("The key k1 already exists", Assert.Throws<DuplicateKeyException>(() => DuplicateKeyException.Publish("k1")).Message);
            }
            finally
            {
                ExceptionBase.LanguageId = null;
            }
        }
    }
}
