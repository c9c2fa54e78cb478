/*
 * Tests KRL variable access through Fixture.Robot.KRLVariables. It covers reading and writing
 * RawValue, change events and their ending on unsubscribe or Dispose, and the internal
 * KRCVariableProxy, reached by reflection. Malformed and undeclared names must be refused with
 * message number 1375.
 */
using System;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot.Variables;
using Xunit;

namespace KRC.Tests
{
	public class VariableTests
	{
		private readonly IKRLVariables variables = Fixture.Robot.KRLVariables;

		[Fact]
		public void VariablesAreReadWrittenAndObserved()
		{
			// A lower-case name must reach the same variable as "$OV_PRO".
			VariableInfo ovPro = variables["$ov_pro"];
			ovPro.RawValue = 30;
			Assert.Equal("30", variables["$OV_PRO"].RawValue);
			Assert.Equal("30", variables.ShowExpression("=$OV_PRO"));

			int changes = 0;
			EventHandler handler = delegate { changes++; };
			ovPro.Changed += handler;
			// The first change counts as the initial answer after subscribing, before any new
			// write.
			Assert.True(Fixture.Until(delegate { return changes == 1; }));
			variables["$OV_PRO"].RawValue = 31;
			Assert.True(Fixture.Until(delegate { return changes == 2; }));
			Assert.Equal(31, ovPro.ConvertToInt32());
			Assert.True(RobotTests.JoinsARunningObservation("$OV_PRO"));

			ovPro.Changed -= handler;
			// Once the only handler is removed, the observation must have stopped.
			Assert.False(RobotTests.JoinsARunningObservation("$OV_PRO"));
		}

		[Fact]
		public void DisposingAVariableEndsItsObservation()
		{
			VariableInfo ovJog = variables["$OV_JOG"];
			ovJog.Changed += delegate { };
			ovJog.Dispose();
			Assert.False(RobotTests.JoinsARunningObservation("$OV_JOG"));
		}

		[Fact]
		public void DisposingTheProxyEndsItsObservations()
		{
			Type type = typeof(VariableInfo).Assembly.GetType("BelneVel.KRCModel.Robot.Variables.KRCVariableProxy");
			// The proxy is internal with a non-public constructor, so it is created through
			// reflection with nonPublic set to true.
			object proxy = Activator.CreateInstance(type, true);
			int answers = 0;
			SetInfoAnswerEventHandler handler = delegate { answers++; };
			type.GetMethod("StartSetInfo").Invoke(proxy, new object[] { "$OV_PRO", handler, null });
			Assert.True(Fixture.Until(delegate { return answers == 1; }));
			((IDisposable)proxy).Dispose();
			// A change made after Dispose, followed by a 500 ms wait, must not add a second
			// answer.
			variables["$OV_PRO"].RawValue = variables["$OV_PRO"].ConvertToInt32() + 1;
			System.Threading.Thread.Sleep(500);
			Assert.Equal(1, answers);
		}

		[Theory]
		[InlineData("1NAME")]
		[InlineData("$NOT_DECLARED")]
		public void AMalformedOrUndeclaredNameIsRefusedWith1375(string name)
		{
			// Both the malformed and the undeclared name must throw number 1375 when subscribed.
			// Refreshing an undeclared name must throw it too.
			KRCException observed = Assert.Throws<KRCException>(delegate { variables[name].Changed += delegate { }; });
			Assert.Equal(1375, observed.MessageData.Number);
			KRCException read = Assert.Throws<KRCException>(delegate { variables["$NOT_DECLARED"].Refresh(); });
			Assert.Equal(1375, read.MessageData.Number);
		}
	}
}
