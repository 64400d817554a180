/*
 * Tests reusable parts: a clickable page area, the page-name metadata generator, a keypad feeding
 * a number typer, SimpleCalc building, printing, parsing and carry checks, close-number
 * generation, and squares moving around a ring. Each test builds its objects with Scene, drives
 * frames, pointer and clicks through Host, and asserts on the state it can observe. The
 * constructor resets Kit first so that no scene objects or log lines carry over from an earlier
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EduUtils.Interface.VirtualRevista.Areas.Internal;
using EduUtils.Visual;
using Example;
using MathUtil;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class ReusablePartsTests
    {
        public ReusablePartsTests()
        {
            // xUnit creates a new instance for each test, so this reset runs before every test.
            Kit.Reset();
        }

        [Fact]
        public void APageAreaReportsClicksAndHoverOverItsRect()
        {
            var area = Scene.Add<ClickablePageArea>(Scene.Obj("Area"));
            // The rect starts at (1,1) and is 2 by 1, so it covers x 1..3 and y 1..2; the collider
            // size is expected to match, and the pointer positions below are picked inside and
            // outside it.
            area.InitArea(new Rect(1, 1, 2, 1), "5_1");
            var events = new List<string>();
            area.OnAreaClick += m => events.Add("click " + m);
            area.OnAreaOver += m => events.Add("over " + m);
            area.OnAreaExit += () => events.Add("exit");
            var look = area.GetComponent<SpriteRenderer>();
            Assert.NotNull(look.sprite.texture);
            Assert.Equal(new Vector2(2, 1), area.GetComponent<BoxCollider2D>().size);

            // (2.9, 1.9) is inside the rect near its top right corner; after two frames the last
            // event should be the hover with the area's label.
            Host.SetPointer(new Vector2(2.9f, 1.9f));
            Host.Frames(2);
            Assert.Equal("over 5_1", events.Last());
            // The sprite is expected to be visible while hovered and fully transparent again after
            // exit.
            Assert.True(look.color.a > 0);
            Host.PointerDown();
            Host.Frame();
            Assert.Contains("click 5_1", events);
            Host.PointerUp();
            // x 3.1 is just past the right edge at 3, so the area should report exit.
            Host.SetPointer(new Vector2(3.1f, 1.5f));
            Host.Frame();
            Assert.Equal("exit", events.Last());
            Assert.Equal(0, look.color.a);

            events.Clear();
            // With CaptureEvents off, neither a click nor leaving the area may raise any event.
            area.CaptureEvents = false;
            Host.Click(area.gameObject);
            Host.SetPointer(new Vector2(10, 10));
            Host.Frame();
            Assert.Empty(events);
        }

        [Fact]
        public void TheMetadataNamesThePageOfTheAreasSide()
        {
            var generator = ScriptableObject.CreateInstance<VirtualBookMetadataGenerator>();
            // The right side of page 4 with index 0 gives "5_1", and the left side with index 2
            // gives "4_3", so the name is the page, plus one on the right side, then the index
            // plus one.
            Assert.Equal("5_1", generator.Generate(new DrawnArea(DrawnArea.DrawSide.Right), 4, 0));
            Assert.Equal("4_3", generator.Generate(new DrawnArea(DrawnArea.DrawSide.Left), 4, 2));
        }

        [Fact]
        public void KeypadKeysTypeIntoTheNumberTyper()
        {
            // Keys are built at offsets of i*2 so that each click reaches one key.
            var keys = Enumerable.Range(0, 10).Select(i => Scene.Box("Key " + i, null, i * 2)).ToArray();
            var addKey = Scene.Box("Add", null, 0, 3);
            var deleteKey = Scene.Box("Delete", null, 2, 3);
            var keyboard = Scene.Add<MathKeyboard>(Scene.Obj("Keyboard"),
                "numberKeys", keys, "AddKey", addKey, "DeleteKey", deleteKey);
            // Each slot has 11 children: 0..9 for digits and 10 for the blank state, which every
            // slot starts in.
            var digits = Enumerable.Range(0, 3).Select(i => Scene.Seq("Slot " + i, null, 11)).ToArray();
            foreach (var digit in digits)
            {
                digit.setCurrentChildIndex(10);
            }
            var typer = Scene.Add<MathNumberTyper>(Scene.Obj("Typer"), "keyboard", keyboard, "digits", digits);
            var pressed = new List<(MathKeyType, int)>();
            keyboard.MathKeyPressed += (type, value, key) => pressed.Add((type, value));
            Host.Frame();

            Host.Click(keys[4]);
            Host.Click(keys[2]);
            // Digits fill the slots from the left: 4 then 2 reads 42, and the third slot stays
            // blank at 10.
            Assert.Equal(42, typer.Value);
            Assert.Equal(new uint[] { 4, 2, 10 }, digits.Select(d => d.CurrentChildIndex));
            Host.Click(addKey);
            // The add key reports its type with value -1 and does not change the typed number.
            Assert.Equal((MathKeyType.ADD, -1), pressed.Last());
            Assert.Equal(42, typer.Value);
            Host.Click(deleteKey);
            Assert.Equal((MathKeyType.DELETE, -1), pressed.Last());
            // Delete removes the last typed digit, so 42 becomes 4.
            Assert.Equal(4, typer.Value);
            typer.Clear();
            // Clear blanks every slot, so the next key starts a new number: 7.
            Assert.All(digits, d => Assert.Equal(10u, d.CurrentChildIndex));
            Host.Click(keys[7]);
            Assert.Equal(7, typer.Value);
        }

        [Fact]
        public void SimpleCalcBuildsPrintsAndChecksEquations()
        {
            // 7/2 is not exact and 8/0 divides by zero, so Create is expected to refuse both.
            Assert.False(SimpleCalc.Create(7, 2, MathOperation.DIVISION, out _));
            Assert.False(SimpleCalc.Create(8, 0, MathOperation.DIVISION, out _));
            Assert.True(SimpleCalc.Create(12, 7, MathOperation.ADDITION, out var calc));
            Assert.Equal("12+7=19", calc.ToString());
            // Passing true swaps the terms in the printed text.
            Assert.Equal("7+12=19", calc.ToString(true));
            SimpleCalc.Create(12, 7, MathOperation.ADDITION, out var same);
            SimpleCalc.Create(12, 7, MathOperation.SUBTRACTION, out var other);
            // Two separately created 12+7 calcs compare equal, while 12-7 does not.
            Assert.True(calc == same);
            Assert.True(calc != other);
            Assert.Equal(5, other.getResult());

            // For 12+7 the units give 2+7=9, so there is no carry in either position. For 58+67
            // the units give 15 and the tens 5+6+1=12, so both positions carry. For 52-38 only the
            // units borrow, as 2<8, and that true is expected second.
            Assert.False(calc.HasTrecere(out var none));
            Assert.Equal(new[] { false, false }, none);
            SimpleCalc.Create(58, 67, MathOperation.ADDITION, out var carry);
            Assert.True(carry.HasTrecere(out var carrySpots));
            Assert.Equal(new[] { true, true }, carrySpots);
            SimpleCalc.Create(52, 38, MathOperation.SUBTRACTION, out var borrow);
            Assert.True(borrow.HasTrecere(out var borrowSpots));
            Assert.Equal(new[] { false, true }, borrowSpots);
        }

        [Theory]
        [InlineData("12+7=19", SimpleCalc.ParseResult.SUCCES)]
        [InlineData("12:3=4", SimpleCalc.ParseResult.SUCCES)]
        [InlineData("12+7=20", SimpleCalc.ParseResult.WRONG_RESULT)]
        [InlineData("12+7", SimpleCalc.ParseResult.NO_EQUAL)]
        [InlineData("12a+7=19", SimpleCalc.ParseResult.INVALID_CHAR)]
        [InlineData("3-5=-2", SimpleCalc.ParseResult.TO_MANY_OPERATIONS)]
        [InlineData("12=12", SimpleCalc.ParseResult.NO_OPERATION)]
        [InlineData("+7=7", SimpleCalc.ParseResult.EMPTY_TERM)]
        [InlineData("99999999999+1=1", SimpleCalc.ParseResult.INVALID_TERM)]
        [InlineData("7/2=3", SimpleCalc.ParseResult.CALC_CREATE_FAILD)]
        public void FromStringReportsEachParseResult(string text, SimpleCalc.ParseResult expected)
        {
            // "99999999999" is above int.MaxValue and is expected to give INVALID_TERM. "7/2=3"
            // parses but fails in Create because the division is not exact.
            Assert.Equal(expected, SimpleCalc.FromString(text, out var calc));
            // A calc is expected exactly when parsing succeeds.
            Assert.Equal(expected == SimpleCalc.ParseResult.SUCCES, calc != null);
        }

        [Fact]
        public void CloseNumbersAreDistinctNearbyAndInRange()
        {
            // The generator is random, so it is sampled 50 times. With centre 1, bounds 0 and 5,
            // and count 3, results must be distinct, never 1, and stay in 0..4, so the upper bound
            // counts as exclusive.
            for (var i = 0; i < 50; i++)
            {
                var close = SimpleCalcGenerator.GenerateCloseNumbers(1, 0, 5, 3);
                Assert.Equal(3, close.Distinct().Count());
                Assert.All(close, n => Assert.True(n != 1 && n >= 0 && n <= 4));
            }
            // Expected to throw are, among others, bounds given backwards (9 to 0), a range 4..5
            // too narrow for two numbers other than 5, and a centre of 12 outside 0..9.
            Assert.ThrowsAny<Exception>(() => SimpleCalcGenerator.GenerateCloseNumbers(5, 0, 9, 1));
            Assert.ThrowsAny<Exception>(() => SimpleCalcGenerator.GenerateCloseNumbers(5, 9, 0));
            Assert.ThrowsAny<Exception>(() => SimpleCalcGenerator.GenerateCloseNumbers(5, 4, 5, 2));
            Assert.ThrowsAny<Exception>(() => SimpleCalcGenerator.GenerateCloseNumbers(12, 0, 9));
        }

        [Fact]
        public void SquaresSpawnInTheRingAndMoveAtTheirSpeed()
        {
            var prefab = Host.NewPrefab("Square").AddComponent<Rigidbody2D>();
            var centre = Scene.Obj("Centre", null, 10, 0).transform;
            // The ring is centred away from the origin at x 10 and lies between radius 1 and 3,
            // with speed 2 and 6 squares.
            var movement = Scene.Add<SquareMovement>(Scene.Obj("Squares"), "squarePrefab", prefab, "circleCenter", centre,
                "innerRadius", 1f, "outerRadius", 3f, "squareSpeed", 2f, "squareCount", 6);
            Host.Frame();
            // The spawned bodies are read from the component's private field.
            var squares = Host.GetField<List<Rigidbody2D>>(movement, "squares");
            Assert.Equal(6, squares.Count);
            var start = squares.Select(s => (Vector2)s.transform.position).ToArray();
            // Every spawn point must lie within the ring.
            Assert.All(start, p => Assert.InRange(Vector2.Distance(p, centre.position), 1f, 3f));
            Host.RunSeconds(1);
            for (var i = 0; i < squares.Count; i++)
            {
                // After one second each square moves at speed 2, so it should be about 2 units
                // from its start, checked to one decimal place.
                Assert.Equal(2f, squares[i].velocity.magnitude, 3);
                Assert.Equal(2f, Vector2.Distance(start[i], squares[i].transform.position), 1);
            }
        }
    }
}
