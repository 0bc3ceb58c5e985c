/*
 * Drives Bingo.StateMachine through push, pop and change on root and nested machines. Every state
 * and machine callback appends a tagged entry to one log, which is compared after each call. S and
 * M build states and machines wired to that log. Expect asserts the log and clears it, so each
 * check sees only the entries from the calls since the previous one. Two further tests check a
 * BasicUIView's child lookup and button wiring, and StateMachineGroupManager's lookup by name.
 */
using System.Collections.Generic;
using Bingo;
using Bingo.Talrorex;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// Rules of Bingo.StateMachine (push/pop/change, nested machines), StateMachineGroupManager and the views' own children.
public class RulesStateTests
{
    /// <summary>
    /// Static because xUnit creates a new class instance for each test. A per-instance counter
    /// would restart at 0 and repeat names that are already registered.
    /// </summary>
    static int count;
    /// <summary>
    /// A per-instance list, so each test starts with an empty log.
    /// </summary>
    readonly List<string> log = new List<string>();

    // State and machine names are process-wide, so each gets a unique suffix; the log uses the tag.
    // Log entries: tag+ enter, tag- exit, tag~ suspend, tag^ resume, tagu update.
    State S(string tag)
    {
        State s = new State("rules." + tag + "." + (++count));
        // isActive is read when the callback runs. An entry logs a plain "+" only if the state is
        // already flagged active, and a plain "-" only if it is still flagged on exit, so the
        // expected logs also pin when the flag changes.
        s.onEnter = () => log.Add(tag + (s.isActive ? "+" : "+(inactive)"));
        s.onExit = forced => log.Add(tag + (s.isActive ? "-" : "-(inactive)"));
        s.onSuspend = () => log.Add(tag + "~");
        s.onResume = () => log.Add(tag + "^");
        s.onUpdate = () => log.Add(tag + "u");
        return s;
    }

    // Machines log enter, exit, suspend and update (not resume).
    StateMachine M(string tag, IState initial)
    {
        StateMachine m = new StateMachine("rules." + tag + "." + (++count), initial);
        m.onEnter = () => log.Add(tag + "+");
        m.onExit = forced => log.Add(tag + "-");
        m.onSuspend = () => log.Add(tag + "~");
        m.onUpdate = () => log.Add(tag + "u");
        return m;
    }

    void Expect(params string[] entries)
    {
        // The comparison is ordered, so the sequence of callbacks is checked, not just which of
        // them ran.
        Assert.Equal(entries, log);
        log.Clear();
    }

    [Fact]
    public void RootMachineDefersStartKeepsOneStateAndChangesTheLast()
    {
        State a = S("a"), b = S("b"), c = S("c");
        StateMachine root = M("R", a);
        Expect();                       // the initial state waits for the first Update
        root.Update();
        // The first Update enters the initial state before any updates run, then updates the
        // machine before its state. The root machine logs no enter of its own.
        Expect("a+", "Ru", "au");
        root.Update();
        Expect("Ru", "au");             // entered once only

        root.PushState(b);
        Expect("a~", "b+");
        root.PushState(b);              // already on the stack
        Expect();
        // The stack still holds a and b once each.
        Assert.Equal(2, root.stateStack.Count);

        root.PopState();
        Expect("b-", "a^");
        Assert.False(b.isActive);
        root.PopState();                // a root keeps its last state
        Expect();
        Assert.Same(a, root.currentState);

        root.ChangeState(c);            // but ChangeState replaces it
        Expect("a-", "c+");
        Assert.Equal(new IState[] { c }, root.stateStack);
        // With no nested machine in focus, ignoreCurrent changes nothing visible: c is exited and
        // a is entered.
        root.ChangeState(a, ignoreCurrent: true);
        Expect("c-", "a+");
        Assert.Equal(new IState[] { a }, root.stateStack);
    }

    [Fact]
    public void NestedMachineTakesFocusAndIsRemovedWhenEmptied()
    {
        State r0 = S("r0"), n0 = S("n0"), x = S("x");
        StateMachine root = M("R", r0);
        root.Update();
        StateMachine nested = M("N", n0);
        log.Clear();

        root.PushState(nested);
        // Pushing a machine suspends the root's state, then enters the machine's initial state
        // before the machine's own enter.
        Expect("r0~", "n0+", "N+");
        Assert.Same(nested, root.currentStateMachine);
        root.Update();
        // Update runs the root, then the focused machine, then that machine's top state. The
        // suspended r0 gets no update.
        Expect("Ru", "Nu", "n0u");

        root.PushState(x);              // lands in the focused nested machine
        Expect("n0~", "x+");
        Assert.Equal(new IState[] { n0, x }, nested.stateStack);
        Assert.Same(x, root.currentState);

        root.PopState();
        Expect("x-", "n0^");
        root.PopState();                // empties the nested machine, which is popped too
        // Exits run from the inner state outward, then the root's uncovered state resumes.
        Expect("n0-", "N-", "r0^");
        Assert.Equal(new IState[] { r0 }, root.stateStack);
        Assert.Same(root, root.currentStateMachine);
        Assert.False(nested.isActive);

        root.PushState(nested);         // an empty machine is not pushed
        Expect();
        Assert.Single(root.stateStack);
    }

    [Fact]
    public void ChangeStateInNestedMachineStaysThereAndIgnoreCurrentPinsToTheRoot()
    {
        State r0 = S("r0"), n0 = S("n0"), t = S("t"), x = S("x"), y = S("y");
        StateMachine root = M("R", r0);
        root.Update();
        StateMachine nested = M("N", n0);
        root.PushState(nested);
        log.Clear();

        root.ChangeState(t);            // replaces the nested machine's only state, keeps the machine
        Expect("n0-", "t+");
        Assert.Equal(new IState[] { t }, nested.stateStack);
        Assert.Equal(new IState[] { r0, nested }, root.stateStack);

        root.PushState(x, ignoreCurrent: true);
        // ignoreCurrent targets the root's stack. The nested machine's top state is suspended
        // before x enters, and the machine itself is suspended afterwards.
        Expect("t~", "x+", "N~");
        Assert.Equal(new IState[] { r0, nested, x }, root.stateStack);
        root.PopState(ignoreCurrent: true);
        // Popping x from the root resumes t and hands focus back to the nested machine. The
        // machine logs no resume because M does not wire one.
        Expect("x-", "t^");
        Assert.Same(nested, root.currentStateMachine);

        root.PushState(y);
        log.Clear();
        root.PopState(ignoreCurrent: true); // closes the machine: children top-first, then itself
        Expect("y-", "t-", "N-", "r0^");
        // Closing the machine empties its stack, so it could not be pushed again until states are
        // added.
        Assert.Empty(nested.stateStack);
    }

    [Fact]
    public void PushWithPreserveKeepsTheMachineStackElseResetsIt()
    {
        State r0 = S("r0"), p0 = S("p0"), p1 = S("p1"), q0 = S("q0"), q1 = S("q1");
        StateMachine kept = M("K", p0), reset = M("Z", q0);
        kept.PushState(p1);
        reset.PushState(q1);
        Expect();                       // inactive machines only flag their states

        StateMachine root1 = M("R1", r0);
        root1.Update();
        root1.PushState(kept, preserve: true);
        // With preserve, both states stay on the machine and p1, pushed last, is current. The log
        // shows p1 entered before p0, which lies beneath it.
        Assert.Same(p1, root1.currentState);
        Expect("r0+", "R1u", "r0u", "r0~", "p1+", "p0+", "K+");    // each flagged state entered once

        State n0 = S("n0");
        StateMachine outer = M("O", M("N", n0));
        Expect();                       // a nested initial machine waits for its parent's start too
        outer.Update();
        // The outer Update enters the nested chain innermost first: n0, then N. It then updates
        // from the outside in.
        Expect("n0+", "N+", "Ou", "Nu", "n0u");

        StateMachine inner = M("I", S("i0"));
        outer.PushState(inner);
        StateMachine kept2 = M("K2", S("k0"));
        State k1 = S("k1");
        kept2.PushState(k1);
        outer.PushState(kept2, preserve: true);  // lands in the focused machine, stack kept
        Assert.Same(k1, outer.currentState);
        // inner is focused after its push, so kept2 goes onto inner's stack rather than outer's,
        // keeping its own stack with k1 on top.
        Assert.Equal(new IState[] { inner.stateStack[0], kept2 }, inner.stateStack);

        StateMachine root2 = M("R2", S("r2"));
        root2.Update();
        log.Clear();
        // Without preserve, the pushed machine is cut back to its initial state: q1 is dropped and
        // loses its active flag, and q0 becomes current.
        root2.PushState(reset);
        Assert.Same(q0, root2.currentState);
        Assert.Equal(new IState[] { q0 }, reset.stateStack);
        Assert.False(q1.isActive);
        Assert.DoesNotContain("q1-", log);  // reset without exit callbacks
    }

    /// <summary>
    /// Exposes GetChildComponent with false as its second argument, so the test can look a child up
    /// by name through the view.
    /// </summary>
    class PlainView : BasicUIView
    {
        public T DirectChild<T>(string name) where T : Component
        {
            return GetChildComponent<T>(name, false);
        }
    }

    [Fact]
    public void ViewFindsWiresAndCleansItsOwnButtons()
    {
        Runtime.BeginLoad();
        PlainView view = new GameObject("rules.view").AddComponent<PlainView>();
        uButton own = LeaderboardTests.Part<uButton>(view.gameObject, "Own");
        PlainView nestedView = LeaderboardTests.Part<PlainView>(view.gameObject, "rules.nested");
        uButton nested = LeaderboardTests.Part<uButton>(nestedView.gameObject, "Nested");
        Runtime.EndLoad();

        // The view's own button is found by name.
        Assert.Same(own, view.DirectChild<uButton>("Own"));
        nested.onUClick.AddListener(b => log.Add("nested"));
        view.SetAllButtonClickDelegate(b => log.Add("view " + b.name));
        own.OnPointerClick(null);
        nested.OnPointerClick(null);
        Expect("view Own", "nested");   // the nested view keeps its own handler

        view.CleanButtonDelegates();
        // After CleanButtonDelegates, the earlier all-buttons handler is gone, so this click logs
        // only "own" and not "view Own" as well.
        view.SetButtonClickDelegate("Own", () => log.Add("own"));
        own.OnPointerClick(null);
        Expect("own");
        Object.DestroyImmediate(view.gameObject);
    }

    [Fact]
    public void GroupManagerFindsGroupsByName()
    {
        StateMachineGroupInfo menu = new StateMachineGroupInfo { name = "rules.menu" };
        StateMachineGroupInfo game = new StateMachineGroupInfo { name = "rules.game" };
        Runtime.BeginLoad();
        StateMachineGroupManager manager = new GameObject("rules.groups").AddComponent<StateMachineGroupManager>();
        manager.members = new[] { menu, game };
        StateMachineGroupManager empty = new GameObject("rules.nogroups").AddComponent<StateMachineGroupManager>();
        empty.members = new StateMachineGroupInfo[0];
        Runtime.EndLoad();

        Assert.Same(game, manager.FindGroup("rules.game"));
        Assert.Same(menu, manager.FindGroup("rules.menu"));
        // An unknown name and an empty member list both give null instead of an exception.
        Assert.Null(manager.FindGroup("rules.other"));
        Assert.Null(empty.FindGroup("rules.menu"));
        Object.DestroyImmediate(manager.gameObject);
        Object.DestroyImmediate(empty.gameObject);
    }
}
