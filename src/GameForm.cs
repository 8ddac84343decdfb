/*
 * Runs the board game's Windows interface around an Engine object: it loads rules data beside the
 * executable, restores or starts a game, and rebuilds the side panel, the card hand and the status
 * line from the engine state after every player action. Each action goes through a button handler
 * that calls an Engine method, optionally resets the per-test choices with Reset, then calls
 * UpdateGame, which autosaves before redrawing. The board itself is painted on demand through
 * PaintBoard and hit-tested through BoardClick, and both place the locations with the same
 * BoardRect geometry. Selected skill, card, supply and ability choices live only in the form until
 * a test is rolled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
namespace GenesisBoard{
/// <summary>
/// Main window; BoardPanel calls back into PaintBoard and BoardClick through its Owner reference.
/// </summary>
internal class GameForm:Form{
 /// <summary>
 /// Images caches loaded pictures by asset file name and is disposed when the form closes; SaveFile
 /// is the autosave path under the user's local application data folder.
 /// </summary>
 public Engine Engine;string BaseDir,SaveFile;Dictionary<string,Image> Images=new Dictionary<string,Image>();
 /// <summary>
 /// SelectedCard holds a card id from the hand, or -1 for no card; Skill is a suit index used to
 /// look up both the suit and the active hero's die size; Supply and Ability are the pending
 /// choices for the next test.
 /// </summary>
 BoardPanel Board;FlowLayoutPanel Side,Hand;Label Status,Foot;ComboBox Diff,Mode;int Skill,SelectedCard=-1;bool Supply,Ability,Sound;
 Color Gold=Color.FromArgb(225,191,126),Ink=Color.FromArgb(238,232,214);
 /// <summary>
 /// The window icon is taken from the running executable itself.
 /// </summary>
 public GameForm(){Text="Genesis Code - The Remnant Protocol | Elias Northcote";Width=1440;Height=980;MinimumSize=new Size(1000,760);StartPosition=FormStartPosition.CenterScreen;BackColor=Color.FromArgb(12,25,18);ForeColor=Ink;Font=new Font("Segoe UI",10);BaseDir=AppDomain.CurrentDomain.BaseDirectory;Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath);
  // The save folder is created up front so later autosaves can write save.json without checking
  // for it.
  Engine=new Engine(Path.Combine(BaseDir,"data.json"));var dir=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Veltarel","GenesisBoard");Directory.CreateDirectory(dir);SaveFile=Path.Combine(dir,"save.json");
  var top=new FlowLayoutPanel{Dock=DockStyle.Top,Height=72,Padding=new Padding(10),AutoSize=false,WrapContents=true};
  top.Controls.Add(new Label{Text="GENESIS CODE",Font=new Font("Georgia",18),AutoSize=true,ForeColor=Gold,Margin=new Padding(5,7,20,0)});
  Diff=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=105};Diff.Items.AddRange(new object[]{"pilgrim","standard","watchman"});Diff.SelectedIndex=1;Mode=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=90};Mode.Items.AddRange(new object[]{"solo","table"});Mode.SelectedIndex=0;
  // The seed is the low 32 bits of the current UTC tick count, so each new game gets a different
  // deal; difficulty and mode come straight from the combo box texts.
  top.Controls.Add(Diff);top.Controls.Add(Mode);top.Controls.Add(Btn("New game",()=>{if(MessageBox.Show("Replace the current local game? Export it first to keep a copy.","New game",MessageBoxButtons.YesNo)==DialogResult.Yes){Engine.Start((uint)DateTime.UtcNow.Ticks,Diff.Text,Mode.Text);Reset();UpdateGame();}},90));
  top.Controls.Add(Btn("Rules",ShowRules,65));top.Controls.Add(Btn("Journal",()=>TextDialog("Expedition journal",string.Join(Environment.NewLine+Environment.NewLine,Engine.S.log.ToArray())),75));
  // The button is built with an empty action, and the real toggle is attached as a second Click
  // handler because it needs the button's own reference to relabel it.
  top.Controls.Add(Btn("Export",Export,70));top.Controls.Add(Btn("Import",Import,70));var snd=Btn("Sound off",()=>{}, 90);snd.Click+=delegate{Sound=!Sound;snd.Text=Sound?"Sound on":"Sound off";};top.Controls.Add(snd);
  Status=new Label{Dock=DockStyle.Top,Height=42,TextAlign=ContentAlignment.MiddleLeft,Padding=new Padding(18,0,0,0),ForeColor=Gold,Font=new Font("Segoe UI",12,FontStyle.Bold)};
  Foot=new Label{Dock=DockStyle.Bottom,Height=40,TextAlign=ContentAlignment.MiddleCenter,Text="Based on the book by Elias Northcote | Play online at www.veltarel.example\nNative Windows Board Game v1.1 | Solo or shared-computer co-op",Font=new Font("Segoe UI",9)};
  Hand=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=240,AutoScroll=true,WrapContents=false,Padding=new Padding(8)};
  Side=new FlowLayoutPanel{Dock=DockStyle.Right,Width=360,AutoScroll=true,FlowDirection=FlowDirection.TopDown,WrapContents=false,Padding=new Padding(14),BackColor=Color.FromArgb(21,40,28)};
  // Board is added first so docking gives it only the area left after the side panel, hand,
  // footer, status line and top bar have taken their edges.
  Board=new BoardPanel{Dock=DockStyle.Fill,Owner=this};Controls.Add(Board);Controls.Add(Side);Controls.Add(Hand);Controls.Add(Foot);Controls.Add(Status);Controls.Add(top);
  // A corrupt or unreadable autosave is reported and then ignored, and a fresh standard solo game
  // is started in its place.
  bool loaded=false;if(File.Exists(SaveFile)){try{Engine.Import(File.ReadAllText(SaveFile));loaded=true;}catch{MessageBox.Show("The local save could not be loaded. You may import an exported save.");}}
  if(!loaded)Engine.Start((uint)DateTime.UtcNow.Ticks,"standard","solo");Reset();UpdateGame();
  FormClosed+=delegate{foreach(var i in Images.Values)i.Dispose();};
 }
 /// <summary>
 /// Found images are cached; a missing file returns null without caching, so it is looked for again
 /// on the next call.
 /// </summary>
 Image Pic(string name){if(!Images.ContainsKey(name)){string p=Path.Combine(BaseDir,"assets",name);if(File.Exists(p))Images[name]=Image.FromFile(p);else return null;}return Images[name];}
 /// <summary>
 /// Every button action runs inside a catch that turns any exception, including those thrown by
 /// Engine or Import, into a message box instead of ending the program.
 /// </summary>
 Button Btn(string text,Action fn,int width=310){var b=new Button{Text=text,Width=width,Height=35,FlatStyle=FlatStyle.Flat,BackColor=Color.FromArgb(37,60,43),ForeColor=Ink,Margin=new Padding(3,5,3,5)};b.Click+=delegate{try{fn();}catch(Exception ex){MessageBox.Show(ex.Message,"Genesis Code");}};return b;}
 /// <summary>
 /// The label owns its font and disposes it when the label is disposed, which happens when
 /// UpdateGame clears the side panel.
 /// </summary>
 void AddLabel(string t,int size=10,Color? color=null){var font=new Font(size>=15?"Georgia":"Segoe UI",size);var label=new Label{Text=t,Width=310,AutoSize=false,Height=Measure(t,size),ForeColor=color??Ink,Font=font,Margin=new Padding(3,5,3,5)};label.Disposed+=delegate{font.Dispose();};Side.Controls.Add(label);}
 /// <summary>
 /// Returns the word-wrapped text height at the panel's 310 pixel width plus 8, but never less than
 /// size+14, so a size 10 label is at least 24 pixels tall.
 /// </summary>
 int Measure(string t,int size){using(var font=new Font(size>=15?"Georgia":"Segoe UI",size))return Math.Max(size+14,TextRenderer.MeasureText(t,font,new Size(310,2000),TextFormatFlags.WordBreak).Height+8);}
 /// <summary>
 /// Mission index is Math.Min(progress,1), so a secured location (progress 2) still reads its
 /// second mission; the default skill is that mission's first listed skill.
 /// </summary>
 void Reset(){SelectedCard=-1;Supply=Ability=false;int loc=Engine.S.positions[Engine.S.active];Skill=Engine.D.locations[loc].missions[Math.Min(Engine.S.progress[loc],1)].skills[0];}
 /// <summary>
 /// Pass reset=false when the player's current skill, card and supply choices should survive the
 /// action.
 /// </summary>
 void Run(Action a,bool reset=true){a();if(reset)Reset();UpdateGame();}
 /// <summary>
 /// Rebuilds the whole right panel and hand from the engine state; it is the single refresh point
 /// and also autosaves on every call.
 /// </summary>
 void UpdateGame(){
  // An autosave failure does not block play; the footer shows the reason and points to manual
  // export.
  try{File.WriteAllText(SaveFile,Engine.Export());}catch(Exception ex){Foot.Text="Autosave unavailable: "+ex.Message+". Use Export.";}
  State s=Engine.S;Status.Text="Turn "+s.turn+"/"+s.limit+"    "+Engine.D.heroes[s.active].shortName+"    Actions "+s.actions+"/2    Integrity "+s.integrity+"/12    Trace "+s.trace+"/12    Supplies "+s.supplies+"/6    Keys "+Engine.Keys()+"/3";
  // Controls are removed and disposed one by one so their fonts and handles are released before
  // new ones are built.
  Side.SuspendLayout();while(Side.Controls.Count>0){var ctrl=Side.Controls[0];Side.Controls.RemoveAt(0);ctrl.Dispose();}while(Hand.Controls.Count>0){var ctrl=Hand.Controls[0];Hand.Controls.RemoveAt(0);ctrl.Dispose();}
  // A test is possible only in the ready phase with an action left on an unfinished location, and
  // location 5 further needs all three keys.
  int loc=s.positions[s.active];Hero hero=Engine.D.heroes[s.active];var mission=Engine.D.locations[loc].missions[Math.Min(s.progress[loc],1)];bool ready=s.phase=="ready";bool canTest=ready&&s.actions>0&&s.progress[loc]<2&&(loc!=5||Engine.Keys()==3);
  if(s.phase=="won"||s.phase=="lost"){AddLabel(s.phase=="won"?"THE SOURCE IS RESTORED":"EXPEDITION ENDED",18,Gold);AddLabel(s.reason);}
  AddLabel(hero.name+" at "+Engine.D.locations[loc].name,15,Gold);AddLabel(s.progress[loc]==2?"Location secured":mission.title,17);AddLabel(s.progress[loc]==2?Engine.D.locations[loc].reward:mission.text);
  if(loc==5&&Engine.Keys()<3)AddLabel("Three Source Keys are required for Tower missions.",10,Color.Salmon);
  // Each skill button captures its own loop variable; choosing a skill also clears the ability
  // flag, since ability eligibility depends on the skill.
  if(canTest){foreach(int skill in mission.skills){Side.Controls.Add(Btn(Engine.D.suits[skill].name+" d"+s.stats[s.active][skill]+(skill==Skill?" [selected]":""),()=>{Skill=skill;Ability=false;UpdateGame();}));}
   var supply=new CheckBox{Text="Spend 1 Supply (+2)",Width=310,Checked=Supply,Enabled=s.supplies>0};supply.CheckedChanged+=delegate{Supply=supply.Checked;UpdateGame();};Side.Controls.Add(supply);
   // Hero 2's ability is always eligible, while hero 0's needs skill 0 and hero 1's needs skill 1;
   // each is usable once per game, tracked in s.used.
   var ability=new CheckBox{Text=hero.ability+" (once per game)",Width=310,Checked=Ability,Enabled=!s.used[s.active]&&(s.active==2||(s.active==0&&Skill==0)||(s.active==1&&Skill==1))};ability.CheckedChanged+=delegate{Ability=ability.Checked;UpdateGame();};Side.Controls.Add(ability);AddLabel(hero.power,9);
   // A value of 0 passed to AddDice paints both dice with a question mark before any roll.
   var p=Engine.Preview(Skill,SelectedCard,Supply,Ability);AddDice(p.sides,0,0);AddLabel("d"+p.sides+" + "+p.bonus+" vs target "+p.target,14,Gold);
   // If the dice sound cannot be played, a system sound is played instead; the test consumes the
   // current choices but they are not reset until the result is settled.
   Side.Controls.Add(Btn("Roll mission test",()=>{if(Sound){try{new SoundPlayer(Path.Combine(BaseDir,"assets","dice-roll.wav")).Play();}catch{SystemSounds.Asterisk.Play();}}Engine.Test(Skill,SelectedCard,Supply,Ability);UpdateGame();}));}
  if(s.interference>0||s.inspiration>0)AddLabel("Next test: "+(s.interference>0?"target +1 ":"")+(s.inspiration>0?"roll +1":""),9,Gold);
  // During the rolled phase the pending roll is shown; otherwise the last settled result, if any,
  // is shown.
  Roll roll=s.phase=="rolled"?s.pending:s.result;
  // Engine.Outcome is called on the pending roll before its fields are displayed, and the success
  // or failure text comes from the current mission while pending, or from the roll's stored text
  // afterwards.
  if(roll!=null){if(s.phase=="rolled")Engine.Outcome(roll);AddDice(roll.sides,roll.roll,roll.traceDie);AddLabel("Skill d"+roll.sides+": "+roll.roll+"   Trace d6: "+roll.traceDie+"\n"+roll.roll+" + "+roll.bonus+" = "+roll.total+" / "+roll.target,14,Gold);AddLabel(roll.ok?"SUCCESS":"SETBACK",15);AddLabel(s.phase=="rolled"?(roll.ok?mission.success:mission.failure):roll.text);AddLabel("Integrity -"+roll.damage+" | Trace +"+roll.trace+"\nCourt effects and rewards apply afterward.",9);}
  // A Joker can be played only on a pending roll with no Joker committed yet, and, unless it is
  // card 52, only when the total is still below the target.
  foreach(int relicCard in s.relics){Button jb=Btn("JOKER: "+Engine.D.cards[relicCard].name,()=>Run(()=>Engine.Relic(relicCard),false));jb.Enabled=s.phase=="rolled"&&s.pending.relic==-1&&(relicCard==52||s.pending.total<s.pending.target);Side.Controls.Add(jb);}
  if(s.phase=="rolled"){AddLabel(s.pending.relic>=52?Engine.D.cards[s.pending.relic].name+" is committed.":"Use up to one Joker, then accept.",9);Side.Controls.Add(Btn("Accept result",()=>Run(()=>Engine.Settle(),true)));}
  // Only locations with a route from the current position get a Move button; the id is copied to a
  // local so each lambda moves to its own target.
  if(ready&&s.actions>0)foreach(var place in Engine.D.locations){int target=place.id;var link=Engine.Route(target);if(link!=null)Side.Controls.Add(Btn("Move: "+place.name+(link.risk>0?" / Trace +"+link.risk:""),()=>Run(()=>Engine.Move(target),true)));}
  Button rest=Btn("Recover (1 action)",()=>Run(()=>Engine.Recover(),false),310);rest.Enabled=ready&&s.actions>0&&!s.rested;Side.Controls.Add(rest);
  // Resupply is limited to locations 1 and 4 and to once per turn through s.stocked.
  Button stock=Btn("Resupply (Garage / Safehouse)",()=>Run(()=>Engine.Resupply(),false),310);stock.Enabled=ready&&s.actions>0&&!s.stocked&&(loc==1||loc==4);Side.Controls.Add(stock);
  // The handler reads s captured at render time; ending the final turn with actions unused asks
  // for confirmation because it loses the game.
  Button end=Btn(s.turn==s.limit?"End final turn":"End turn / World Event",()=>{if(s.turn==s.limit&&s.actions>0&&MessageBox.Show("End the final turn now? This loses the game.","Final turn",MessageBoxButtons.YesNo)!=DialogResult.Yes)return;Run(()=>Engine.End(),true);},310);end.Enabled=ready;Side.Controls.Add(end);
  if(s.lastEvent>=0){AddLabel("WORLD EVENT: "+Engine.D.events[s.lastEvent].title,12,Gold);AddLabel(Engine.D.events[s.lastEvent].text,9);}
  // Lists the short names of heroes whose once-per-game ability has been spent, out of the three
  // heroes.
  AddLabel("Abilities used: "+string.Join(", ",Enumerable.Range(0,3).Where(i=>s.used[i]).Select(i=>Engine.D.heroes[i].shortName).ToArray())+"\nJokers spent: "+s.spent.Count+"/2",9);
  if(SelectedCard>=0&&canTest)Side.Controls.Add(Btn("Use no card",()=>{SelectedCard=-1;UpdateGame();},310));
  // The card rule text is derived from rank: Ace gives +3; ranks 2 to 4 give +1, 5 to 9 give +2
  // and higher give +3, plus 2 when matching; for example rank 12 reads "+3 base / +2 matching /
  // Integrity +1". Clicking the selected card deselects it.
  foreach(int cardId in s.hand){var c=Engine.D.cards[cardId];var card=new CardButton{Art=Pic(c.art),Rank=c.label+" "+Engine.D.suits[c.suit].symbol,NameText=c.name,Accent=ColorTranslator.FromHtml(Engine.D.suits[c.suit].color),Chosen=SelectedCard==cardId,Rule=c.rank==1?"Wild Ace: +3 to any test":"+"+(c.rank<=4?1:c.rank<=9?2:3)+" base / +2 matching"+(c.rank==11?" / Trace -1":c.rank==12?" / Integrity +1":c.rank==13?" / Supply +1":""),Enabled=canTest,AccessibleName=c.label+" "+Engine.D.suits[c.suit].name+" "+c.name};card.Click+=delegate{SelectedCard=SelectedCard==cardId?-1:cardId;UpdateGame();};Hand.Controls.Add(card);}
  Side.ResumeLayout();Board.Invalidate();
 }
 /// <summary>
 /// Fits a 3:2 board into the width minus 20, shrinking it if it would leave under 105 pixels below
 /// for the hero strip; for a 1000x600 area, 980x653 is too tall, so it becomes 742.5x495 centred
 /// at x 128.75.
 /// </summary>
 RectangleF BoardRect(Rectangle rect){float size=rect.Width-20,by=size*2/3;if(by>rect.Height-105){by=rect.Height-105;size=by*3/2;}return new RectangleF((rect.Width-size)/2,10,size,by);}
 public void PaintBoard(Graphics g,Rectangle rect){
  g.SmoothingMode=SmoothingMode.AntiAlias;RectangleF b=BoardRect(rect);var art=Pic("board-art.png");if(art!=null)g.DrawImage(art,b);
  // Location coordinates are percentages of the board rectangle, so the layout scales with the
  // window.
  Func<Place,PointF> pt=l=>new PointF(b.X+b.Width*l.x/100f,b.Y+b.Height*l.y/100f);
  // Each link is trimmed by 12% of the board width at both ends so it starts at the location
  // circles; near-vertical links are shifted right and trimmed by less vertically, and risky links
  // are dashed with their trace cost at the midpoint.
  foreach(Link l in Engine.D.links){var a=pt(Engine.D.locations[l.a]);var c=pt(Engine.D.locations[l.b]);float dx=c.X-a.X,dy=c.Y-a.Y,len=(float)Math.Sqrt(dx*dx+dy*dy),radius=b.Width*.12f;using(Pen p=new Pen(l.risk>0?Color.Salmon:Gold,2)){if(l.risk>0)p.DashStyle=DashStyle.Dash;if(Math.Abs(dx)<1)g.DrawLine(p,a.X+radius*.9f,a.Y+Math.Sign(dy)*radius*.45f,c.X+radius*.9f,c.Y-Math.Sign(dy)*radius*.45f);else g.DrawLine(p,a.X+dx/len*radius,a.Y+dy/len*radius,c.X-dx/len*radius,c.Y-dy/len*radius);}if(l.risk>0)using(var font=new Font("Segoe UI",8))g.DrawString("+"+l.risk+" TRACE",font,Brushes.Wheat,(a.X+c.X)/2,(a.Y+c.Y)/2);}
  DrawCenter(g,"GENESIS CODE",new Font("Georgia",Math.Max(12,b.Width/33)),Gold,new RectangleF(b.X,b.Y+b.Height*.055f,b.Width,35));
  State s=Engine.S;
  // The current location gets a thick ivory ring and reachable ones a dashed gold ring; hero
  // portraits sharing a location are stepped 25 pixels apart from 35 left of the centre.
  for(int i=0;i<6;i++){Place lp=Engine.D.locations[i];PointF p=pt(lp);float size=b.Width*.115f;bool here=s.positions[s.active]==i,route=Engine.Route(i)!=null&&s.phase=="ready"&&s.actions>0;using(Pen pen=new Pen(here?Color.Ivory:route?Gold:Color.FromArgb(100,Gold),here?3:1)){if(route&&!here)pen.DashStyle=DashStyle.Dash;g.DrawEllipse(pen,p.X-size,p.Y-size,size*2,size*2);}RectangleF nb=new RectangleF(p.X-size,p.Y+size*.65f,size*2,24);using(var box=new SolidBrush(Color.FromArgb(225,10,25,18)))g.FillRectangle(box,nb);DrawCenter(g,lp.name,new Font("Georgia",Math.Max(9,b.Width/75)),Gold,nb);DrawCenter(g,s.progress[i]==2?"COMPLETE":s.progress[i]+" / 2 MISSIONS",new Font("Segoe UI",8),Color.Wheat,new RectangleF(p.X-size,p.Y+size,size*2,18));int n=0;for(int j=0;j<3;j++)if(s.positions[j]==i){Image head=Pic(Engine.D.heroes[j].art);if(head!=null){RectangleF r=new RectangleF(p.X-35+n*25,p.Y-size,23,33);g.DrawImage(head,r);g.DrawRectangle(Pens.Gold,r.X,r.Y,r.Width,r.Height);}n++;}}
  DrawCenter(g,"BASED ON THE BOOK BY ELIAS NORTHCOTE | WWW.VELTAREL.EXAMPLE",new Font("Segoe UI",8),Color.Wheat,new RectangleF(b.X,b.Bottom-25,b.Width,20));
  // The strip below the board splits into three columns, one per hero, each listing the first
  // letter of every suit with that hero's die size; the active hero is drawn in gold.
  for(int i=0;i<3;i++){float x=b.X+i*b.Width/3f;string t=Engine.D.heroes[i].shortName+" at "+Engine.D.locations[s.positions[i]].name+"\n"+string.Join("  ",s.stats[i].Select((v,k)=>Engine.D.suits[k].name.Substring(0,1)+" d"+v).ToArray());using(var font=new Font("Segoe UI",9))g.DrawString(t,font,i==s.active?Brushes.Gold:Brushes.LightGray,new RectangleF(x,b.Bottom+15,b.Width/3-5,65));}
 }
 /// <summary>
 /// The skill die is drawn at x 5 and the trace d6 at x 160 in a fixed 310x218 panel that repaints
 /// from the captured values.
 /// </summary>
 void AddDice(int sides,int roll,int trace){var p=new Panel{Width=310,Height=218,BackColor=Color.FromArgb(7,16,24)};p.Paint+=delegate(object sender,PaintEventArgs e){e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;using(Pen border=new Pen(Color.FromArgb(36,70,72)))e.Graphics.DrawRectangle(border,0,0,309,217);PaintCipherDie(e.Graphics,5,sides,roll,false);PaintCipherDie(e.Graphics,160,6,trace,true);};Side.Controls.Add(p);}
 /// <summary>
 /// The outline is picked by die size: 12 and 10 and 8 get their own polygons, and any other size,
 /// including the d6, uses the chamfered square; the grid and circuit lines are clipped to that
 /// outline.
 /// </summary>
 void PaintCipherDie(Graphics g,float left,int sides,int value,bool trace){var state=g.Save();g.TranslateTransform(left,0);g.ScaleTransform(.9f,.9f);Color accent=trace?Color.FromArgb(255,98,92):Color.FromArgb(66,245,190),detail=trace?Color.FromArgb(255,173,115):Color.FromArgb(97,223,255);DrawCenter(g,trace?"TRACE / INTRUSION":"SKILL / CIPHER",new Font("Consolas",7,FontStyle.Bold),accent,new RectangleF(0,7,160,16));g.TranslateTransform(0,22);PointF[] pts=sides==12?new[]{new PointF(51,19),new PointF(109,19),new PointF(143,53),new PointF(143,120),new PointF(109,155),new PointF(51,155),new PointF(17,120),new PointF(17,53)}:sides==10?new[]{new PointF(80,17),new PointF(134,49),new PointF(144,106),new PointF(80,158),new PointF(16,106),new PointF(26,49)}:sides==8?new[]{new PointF(80,18),new PointF(140,86),new PointF(80,158),new PointF(20,86)}:new[]{new PointF(37,23),new PointF(123,23),new PointF(142,43),new PointF(142,132),new PointF(123,151),new PointF(37,151),new PointF(18,132),new PointF(18,43)};using(SolidBrush shadow=new SolidBrush(Color.FromArgb(2,5,8))){g.TranslateTransform(0,5);g.FillPolygon(shadow,pts);g.TranslateTransform(0,-5);}using(LinearGradientBrush face=new LinearGradientBrush(new RectangleF(15,17,130,145),Color.FromArgb(45,61,70),Color.FromArgb(4,12,19),45))g.FillPolygon(face,pts);using(Pen border=new Pen(accent,1.8f))g.DrawPolygon(border,pts);using(GraphicsPath clip=new GraphicsPath()){clip.AddPolygon(pts);var oldClip=g.Save();g.SetClip(clip);using(Pen grid=new Pen(Color.FromArgb(100,detail),1)){g.DrawLine(grid,80,18,48,60);g.DrawLine(grid,80,18,112,60);g.DrawLine(grid,20,86,48,60);g.DrawLine(grid,140,86,112,60);g.DrawLine(grid,20,110,48,115);g.DrawLine(grid,48,115,80,158);g.DrawLine(grid,140,110,112,115);g.DrawLine(grid,112,115,80,158);}using(Pen circuit=new Pen(Color.FromArgb(165,accent),1.2f)){g.DrawLines(circuit,new[]{new PointF(24,78),new PointF(36,78),new PointF(44,70),new PointF(44,44),new PointF(57,44)});g.DrawLines(circuit,new[]{new PointF(136,78),new PointF(124,78),new PointF(116,70),new PointF(116,44),new PointF(103,44)});g.DrawLines(circuit,new[]{new PointF(20,97),new PointF(34,97),new PointF(43,106),new PointF(43,132),new PointF(61,132)});g.DrawLines(circuit,new[]{new PointF(140,97),new PointF(126,97),new PointF(117,106),new PointF(117,132),new PointF(99,132)});}using(SolidBrush nodes=new SolidBrush(accent)){foreach(var p in new[]{new PointF(57,44),new PointF(103,44),new PointF(61,132),new PointF(99,132)})g.FillEllipse(nodes,p.X-2,p.Y-2,4,4);g.FillRectangle(nodes,27,83,3,7);g.FillRectangle(nodes,130,83,3,7);}
   // Two-digit values use a smaller font so they fit the screen; a trace roll of 6 draws a cross
   // instead of the five blocks, and the whole transform and clip are restored at the end so later
   // painting is unaffected.
   PointF[] monitor=new[]{new PointF(51,55),new PointF(109,55),new PointF(119,65),new PointF(119,112),new PointF(109,122),new PointF(51,122),new PointF(41,112),new PointF(41,65)};using(LinearGradientBrush m=new LinearGradientBrush(new RectangleF(41,55,78,67),trace?Color.FromArgb(52,20,29):Color.FromArgb(6,46,41),Color.FromArgb(3,10,17),90))g.FillPolygon(m,monitor);using(Pen mb=new Pen(Color.FromArgb(165,accent)))g.DrawPolygon(mb,monitor);using(Pen scan=new Pen(Color.FromArgb(20,accent)))for(int y=66;y<116;y+=4)g.DrawLine(scan,44,y,116,y);using(Pen reticle=new Pen(detail,2)){g.DrawLines(reticle,new[]{new PointF(47,70),new PointF(47,62),new PointF(56,62)});g.DrawLines(reticle,new[]{new PointF(104,62),new PointF(113,62),new PointF(113,70)});g.DrawLines(reticle,new[]{new PointF(47,107),new PointF(47,115),new PointF(56,115)});g.DrawLines(reticle,new[]{new PointF(104,115),new PointF(113,115),new PointF(113,107)});}DrawCenter(g,"GENESIS CODE",new Font("Consolas",6,FontStyle.Bold),detail,new RectangleF(40,40,80,13));DrawCenter(g,value==0?"?":value.ToString(),new Font("Consolas",value>=10?27:31,FontStyle.Bold),accent,new RectangleF(40,64,80,44));DrawCenter(g,"D"+sides.ToString("00")+(trace?" TRACE":" SKILL"),new Font("Consolas",6),detail,new RectangleF(45,106,70,12));using(SolidBrush blocks=new SolidBrush(detail)){if(trace&&value==6){g.FillRectangle(blocks,78,126,4,14);g.FillRectangle(blocks,74,130,12,4);}else for(int k=0;k<5;k++)g.FillRectangle(blocks,67+k*6,129,3,4);}g.Restore(oldClip);}string status=value==0?"AWAITING INPUT":trace?(value==6?"BREACH VECTOR":value>=4?"SIGNAL DETECTED":"SIGNAL QUIET"):"ROLL RESOLVED";DrawCenter(g,status,new Font("Consolas",7,FontStyle.Bold),accent,new RectangleF(0,167,160,15));DrawCenter(g,trace?"TRACE d6 / CROSS = 6":"SKILL d"+sides+" / SOURCE LINK",new Font("Consolas",6),Color.FromArgb(156,175,183),new RectangleF(0,185,160,13));g.Restore(state);}
 /// <summary>
 /// The font passed in is disposed here, so callers must hand over a new font and not reuse it
 /// afterwards.
 /// </summary>
 void DrawCenter(Graphics g,string t,Font f,Color c,RectangleF r){using(f)using(var b=new SolidBrush(c))using(var format=new StringFormat{Alignment=StringAlignment.Center,LineAlignment=StringAlignment.Center})g.DrawString(t,f,b,r,format);}
 /// <summary>
 /// Uses the same board rectangle and a radius of 12% of its width as the painted links; only the
 /// first hit location is handled, moving there if reachable, otherwise showing its reward and both
 /// mission titles.
 /// </summary>
 public void BoardClick(Point p,Rectangle rect){RectangleF b=BoardRect(rect);for(int i=0;i<6;i++){Place l=Engine.D.locations[i];float x=b.X+b.Width*l.x/100f,y=b.Y+b.Height*l.y/100f,r=b.Width*.12f;if(Math.Pow(p.X-x,2)+Math.Pow(p.Y-y,2)<r*r){try{if(Engine.Route(i)!=null&&Engine.S.phase=="ready"&&Engine.S.actions>0)Run(()=>Engine.Move(i),true);else MessageBox.Show(l.reward+"\n\n"+l.missions[0].title+"\n"+l.missions[1].title,l.name);}catch(Exception ex){MessageBox.Show(ex.Message);}return;}}}
 void Export(){using(SaveFileDialog d=new SaveFileDialog{Filter="Genesis board save (*.json)|*.json",FileName="Genesis-Code-Board-Save.json"})if(d.ShowDialog()==DialogResult.OK)File.WriteAllText(d.FileName,Engine.Export());}
 /// <summary>
 /// Files over one million bytes are rejected by throwing, which the button wrapper reports; a
 /// failed import puts the previous state back before rethrowing, and a successful one is autosaved
 /// by UpdateGame.
 /// </summary>
 void Import(){using(OpenFileDialog d=new OpenFileDialog{Filter="Genesis board save (*.json)|*.json"})if(d.ShowDialog()==DialogResult.OK){if(new FileInfo(d.FileName).Length>1000000)throw new Exception("Save too large.");var imported=File.ReadAllText(d.FileName);var oldState=Engine.S;try{Engine.Import(imported);}catch{Engine.S=oldState;throw;}Reset();UpdateGame();}}
 /// <summary>
 /// Shows text in a modal, read-only window owned by the main form.
 /// </summary>
 void TextDialog(string title,string text){using(var f=new Form{Text=title,Width=760,Height=700,StartPosition=FormStartPosition.CenterParent,BackColor=BackColor,ForeColor=Ink})using(var b=new RichTextBox{Dock=DockStyle.Fill,ReadOnly=true,Text=text,BackColor=Color.FromArgb(20,38,26),ForeColor=Ink,Font=new Font("Segoe UI",11),BorderStyle=BorderStyle.None}){f.Controls.Add(b);f.ShowDialog(this);}}
 /// <summary>
 /// When RULES.txt is absent beside the executable, a fallback message is shown instead.
 /// </summary>
 void ShowRules(){string p=Path.Combine(BaseDir,"RULES.txt");TextDialog("Genesis Code - Rules",File.Exists(p)?File.ReadAllText(p):"Rules file missing. See the print-and-play rulebook.");}
}}
