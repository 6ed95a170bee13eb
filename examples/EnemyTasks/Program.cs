// Plays Behavior Designer's part: one enemy runs EnemyAttack against one target, then CalculateSpawnAmount runs once.
using BehaviorDesigner.Runtime;
using pellavel.behaviordesigner;
using rpg;
using rpg.bd;
using rpg.bd.tasks;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using UnityEngine;
using UnityEngine.AI;

// The enemy is built with its item id, its Enemy_BD data, sounds, an Animator that the loop below
// watches, and a NavMeshAgent.
var enemyObject = new GameObject("Enemy");
enemyObject.AddComponent<GameItemObject>().loid = "enemy1";
enemyObject.AddComponent<Enemy_BD>().enemy = new Enemy { radius = 0.5f, attackInterval = 1f, meleeAttackDistance = 1.5f, rangedAttackDistance = 8f };
enemyObject.AddComponent<EnemySounds>();
var animator = enemyObject.AddComponent<Animator>();
enemyObject.AddComponent<NavMeshAgent>();

// The target stands to the enemy's right, so the enemy turns 90 degrees before it attacks.
var targetObject = new GameObject("Target");
targetObject.transform.position = new Vector3(2f, 0f, 0f);
var target = new Pet { radius = 0.5f };
targetObject.AddComponent<Pet_BD>().pet = target;

var behavior = enemyObject.AddComponent<Behavior>();
behavior.SetVariable("_SceneTarget", new SharedSceneTarget { Value = new SceneTarget { target = target } });
behavior.SetVariable("_AttackAnimation", new SharedEnemyAnimation { Value = EnemyAnimationType.Melee });
behavior.SetVariable("_FaceToTargetRotationSpeed", new SharedFloat { Value = 180f });
behavior.SetVariable("_MaxAttackAngle", new SharedFloat { Value = 20f });
// The attack state variable is kept as a local so that each frame can print its Value after the
// task has run.
var attackState = new SharedEnemyAttackState();
behavior.SetVariable("_AttackState", attackState);
behavior.task = new EnemyAttack();

var attackHash = Animator.StringToHash("Attack");
var shown = "";
int attacks = 0, attackFrame = 0;
// The loop runs for at most 300 frames and ends early once the behavior reports Failure.
for (int frame = 1; frame <= 300 && behavior.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure; frame++)
{
    PlayerLoop.RunFrame();
    var line = attackState.Value + " " + behavior.ExecutionStatus;
    // A line is printed only when the state or the status changes, so the output lists transitions
    // with their time and the enemy's facing.
    if (line != shown)
    {
        System.Console.WriteLine("{0,5:F2}s  {1,-10} facing {2}", Time.time, line, enemyObject.transform.forward);
        shown = line;
    }
    // An attack is counted once, when layer 0 is in the Attack state. attackFrame stays set until
    // the simulated animation ends, so an Attack state lasting many frames is still counted only
    // once.
    if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == attackHash && attackFrame == 0)
    {
        attackFrame = frame;
        System.Console.WriteLine("{0,5:F2}s  attack {1}", Time.time, ++attacks);
    }
    // The attack animation's part: its damage frame, then its end.
    if (attackFrame > 0 && frame == attackFrame + 20)
    {
        behavior.SendEvent("OnAnimationDamage");
        System.Console.WriteLine("{0,5:F2}s  damage", Time.time);
    }
    // Going back to AttackIdle lets the next Attack state be seen as a new attack. After the
    // second attack, the target moves 6 m away.
    if (attackFrame > 0 && frame == attackFrame + 30)
    {
        animator.Play("AttackIdle");
        attackFrame = 0;
        if (attacks == 2)
        {
            targetObject.transform.position = new Vector3(6f, 0f, 0f);
            System.Console.WriteLine("{0,5:F2}s  target steps back to 6 m", Time.time);
        }
    }
}

// A second behavior runs CalculateSpawnAmount once, against a game with two heroes and a base of
// 5. Its output lands in result and is printed beside the multiplier GameHelpers gives for that
// game.
App.game = new Game();
App.game.heroes.Add(new Hero());
App.game.heroes.Add(new Hero());
var spawner = new GameObject("Spawner").AddComponent<Behavior>();
var result = new SharedInt();
spawner.SetVariable("_BaseSpawnAmount", new SharedInt { Value = 5 });
spawner.SetVariable("_ResultSpawnAmount", result);
spawner.task = new CalculateSpawnAmount();
PlayerLoop.RunFrame();
System.Console.WriteLine("spawn amount for 2 heroes: 5 x {0} = {1} ({2})", GameHelpers.GetSpawnMultiplier(App.game), result.Value, spawner.ExecutionStatus);
